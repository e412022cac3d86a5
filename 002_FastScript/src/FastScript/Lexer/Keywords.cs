using FastScript.Utils;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace FastScript.Lexer
{
  // Fast keyword search

  #region Keyword

  /// <summary>Keyword</summary>
  public class Keyword
  {
    /// <summary>Name</summary>
    public string Name { get; }

    /// <summary>Keyword kind</summary>
    public KeywordKind Kind { get; }

    /// <summary>Keyword ID</summary>
    public int Id { get; }

    /// <summary>Initializes a new instance of the <see cref="Keyword"/> class.</summary>
    /// <param name="name">Name</param>
    /// <param name="kind">Keyword kind</param>
    public Keyword(string name, KeywordKind kind, int id)
    {
      Name = name;
      Kind = kind;
      Id = id;
    }
  }
  #endregion

  #region Keywords

  /// <summary>Keywords</summary>
  public class Keywords
  {
    private readonly List<Keyword>[] _keywords;
    private int _id;

    /// <summary>Initializes a new instance of the <see cref="Keywords"/> class.</summary>
    public Keywords()
    {
      // There is one bucket for each first ASCII char 0..127, so Find scans only the keywords that
      // share the first char.
      _keywords = new List<Keyword>[128];

      for (int i = 0; i < _keywords.Length; i++)
        _keywords[i] = new List<Keyword>();
    }

    /// <summary>Adds keyword.</summary>
    /// <param name="name">Keyword.</param>
    /// <param name="kind">Keyword kind.</param>
    public void Add(string name, KeywordKind kind)
    {
      // Chars above 127 are rejected because they would fall outside the 128 buckets.
      if (name[0] > 127)
        throw new Exception("Keyword name must start with ascii 0..127 symbol");
      // Ids run from 0 in the order keywords are added. Duplicate names get separate entries, and
      // Find returns the earliest one.
      _keywords[name[0]].Add(new Keyword(name, kind, _id++));
    }

    /// <summary>Finds keyword.</summary>
    /// <param name="name">Name.</param>
    /// <param name="caseSensitive">Search case sensitive.</param>
    /// <returns>Keyword.</returns>
    public Keyword Find(CharSpan name, bool caseSensitive)
    {
      // Only the searched name is lowercased, so case-insensitive matching finds only keywords
      // that were added in lower case.
      if (!caseSensitive)
        name = name.ToString().ToLowerInvariant();

      var list = _keywords[name[0]];
      for (int i = 0; i < list.Count; i++)
        if (list[i].Name == name)
          return list[i];

      return null;
    }
  }
  #endregion
}

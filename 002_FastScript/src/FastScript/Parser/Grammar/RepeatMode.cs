using System;

namespace FastScript.Parser.Grammar
{
  /// <summary>Repeat mode of a grammar node (the grammar's "mod" value).</summary>
  public enum RepeatMode
  {
    /// <summary>Exactly once (mod="").</summary>
    Single,

    /// <summary>Optional (mod="?").</summary>
    ZeroOrSingle,

    /// <summary>Zero or more times (mod="*").</summary>
    ZeroOrMany,

    /// <summary>One or more times (mod="+").</summary>
    Many
  }

  /// <summary>Parses the grammar's "mod" value.</summary>
  public static class RepeatModeExtensions
  {
    /// <summary>Parses "" (Single), "?" (ZeroOrSingle), "*" (ZeroOrMany), "+" (Many)
    /// or a RepeatMode name (case-insensitive).</summary>
    /// <param name="text">Text.</param>
    /// <returns>Repeat mode.</returns>
    /// <exception cref="Exception">Unknown text.</exception>
    public static RepeatMode ParseRepeatMode(this string text)
    {
      // A null mod is treated like an empty one and means exactly once.
      switch (text)
      {
        case null:
        case "": return RepeatMode.Single;
        case "?": return RepeatMode.ZeroOrSingle;
        case "*": return RepeatMode.ZeroOrMany;
        case "+": return RepeatMode.Many;
      }

      // Enum.TryParse would also accept digits and comma-separated lists of names. Requiring a
      // leading letter and no comma limits input to a single member name. text[0] is safe because
      // "" was handled above.
      if (char.IsLetter(text[0]) && text.IndexOf(',') < 0 && Enum.TryParse(text, true, out RepeatMode mode))
        return mode;

      throw new Exception("Invalid grammar: mod " + text + " not known.");
    }
  }
}

/*
 * A read-only slice of a string, kept as the string, a start index and a length, so text can be
 * referred to without copying it. Equality compares chars ordinally, and strings convert
 * implicitly to whole-string spans, so a span can be compared with a string directly.
 */
using System;

namespace FastScript.Utils
{
  /// <summary>Slice of a string.</summary>
  public readonly struct CharSpan : IEquatable<CharSpan>
  {
    private readonly string _text;
    private readonly int _start;

    /// <summary>Initializes a new instance of the <see cref="CharSpan"/> struct.</summary>
    /// <param name="text">String.</param>
    /// <param name="start">Start index in the string.</param>
    /// <param name="length">Length.</param>
    public CharSpan(string text, int start, int length)
    {
      _text = text;
      _start = start;
      Length = length;
    }

    /// <summary>Length.</summary>
    public int Length { get; }

    /// <summary>Char at given index.</summary>
    public char this[int index] => _text[_start + index];

    public static implicit operator CharSpan(string text)
    {
      // A null string becomes an empty span, which equals any other empty span.
      return new CharSpan(text, 0, text?.Length ?? 0);
    }

    public static bool operator ==(CharSpan a, CharSpan b) => a.Equals(b);

    public static bool operator !=(CharSpan a, CharSpan b) => !a.Equals(b);

    public static bool operator ==(CharSpan a, string b) => a.Equals((CharSpan)b);

    public static bool operator !=(CharSpan a, string b) => !a.Equals((CharSpan)b);

    public static bool operator ==(string a, CharSpan b) => b.Equals((CharSpan)a);

    public static bool operator !=(string a, CharSpan b) => !b.Equals((CharSpan)a);

    /// <summary>Compares chars.</summary>
    public bool Equals(CharSpan other)
    {
      // Empty spans match without a char compare; e.g. the slice ("abc", 1, 2) and "bc" both have
      // length 2 and compare "bc" with "bc", so they are equal.
      return Length == other.Length && (Length == 0 ||
        string.CompareOrdinal(_text, _start, other._text, other._start, Length) == 0);
    }

    public override bool Equals(object obj)
    {
      return obj is CharSpan span && Equals(span) ||
        obj is string s && Equals((CharSpan)s);
    }

    public override int GetHashCode()
    {
      return string.GetHashCode(_text.AsSpan(_start, Length));
    }

    public override string ToString()
    {
      // A span with no string gives "".
      return _text?.Substring(_start, Length) ?? "";
    }
  }
}

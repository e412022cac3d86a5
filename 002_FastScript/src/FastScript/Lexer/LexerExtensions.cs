using System;

namespace FastScript.Lexer
{
  /// <summary>Parses the grammar's "runif", "skipif" and "kind" values.</summary>
  public static class LexerExtensions
  {
    /// <summary>Parses a token kind name (case-insensitive, e.g. "ident", "Number").</summary>
    /// <param name="text">Text.</param>
    /// <returns>Token kind, or None if the text is empty or not a token kind name.</returns>
    public static TokenKind ParseTokenKind(this string text)
    {
      return ParseEnum<TokenKind>(text);
    }

    /// <summary>Parses a keyword kind name (case-insensitive).</summary>
    /// <param name="text">Text.</param>
    /// <returns>Keyword kind, or None if the text is empty or not a keyword kind name.</returns>
    public static KeywordKind ParseKeywordKind(this string text)
    {
      return ParseEnum<KeywordKind>(text);
    }

    /// <summary>
    /// Null, empty and non-letter-first text all give None. For example, "Ident" and "ident" both
    /// give Ident, while "7" and ",;" give None, so the caller can treat ",;" as a char set.
    /// </summary>
    private static T ParseEnum<T>(string text) where T : struct, Enum
    {
      // only names: Enum.TryParse also takes numbers and comma lists (char sets like ",;")
      if (!string.IsNullOrEmpty(text) && char.IsLetter(text[0]) && text.IndexOf(',') < 0 &&
          Enum.TryParse(text, true, out T value))
        return value;

      return default;
    }
  }
}

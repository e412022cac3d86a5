namespace FastScript.Lexer
{
  /// <summary>Token kind.</summary>
  public enum TokenKind
  {
    /// <summary>Not scanned yet.</summary>
    None,

    /// <summary>Invalid token.</summary>
    Invalid,

    /// <summary>Whitespace, line breaks and comments.</summary>
    Trivia,

    /// <summary>Single operator or punctuation char.</summary>
    Char,

    /// <summary>Identifier.</summary>
    Ident,

    /// <summary>Keyword.</summary>
    Keyword,

    /// <summary>Number literal.</summary>
    Number,

    /// <summary>String literal.</summary>
    String,

    /// <summary>End of source code.</summary>
    Eof
  }
}

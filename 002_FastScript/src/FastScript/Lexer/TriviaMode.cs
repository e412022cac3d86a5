namespace FastScript.Lexer
{
  /// <summary>How the parser keeps trivia (whitespace and comments).</summary>
  public enum TriviaMode
  {
    /// <summary>Trivia and unnamed tokens are not added to the AST; their width goes to the next token.</summary>
    None,

    /// <summary>Trivia is added to the AST as "trivia" tokens.</summary>
    All
  }
}

namespace FastScript.Lexer
{
  /// <summary>Keyword kind (the grammar's keyword "kind" and "runif"/"skipif" values).</summary>
  public enum KeywordKind
  {
    /// <summary>No kind.</summary>
    None,

    /// <summary>C# modifier keyword (private, public, static, ...).</summary>
    Modifier,

    /// <summary>C# predefined type keyword (int, string, void, ...).</summary>
    PredefinedType,
  }
}

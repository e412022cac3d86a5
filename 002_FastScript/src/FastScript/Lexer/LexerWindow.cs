using System.Runtime.CompilerServices;

namespace FastScript.Lexer
{
  #region LexerWindow

  // Sliding window to lexer
  // Maintains 1024 cached tokens
  // Fetches and can restore tokens

  /// <summary>Source code and tokens lexer window.</summary>
  internal class LexerWindow
  {
    /// <summary>
    /// Ring of reusable tokens. Positions wrap to 0, so at most 1023 tokens behind the current one
    /// can be returned to without rescanning.
    /// </summary>
    private readonly LexerToken[] _tokens = new LexerToken[1024];
    private int _tokenPosition;

    // Buffer of tokens

    /// <summary>Creates a new instance of the <see cref="LexerWindow"/> class.</summary>
    /// <param name="sourceLexer">Source code lexer.</param>
    public LexerWindow(LexerBase sourceLexer)
    {
      SourceLexer = sourceLexer;
    }

    /// <summary>Source code lexer.</summary>
    public LexerBase SourceLexer { get; }

    /// <summary>Token position.</summary>
    public int Position
    {
      get
      {
        return _tokenPosition;
      }
      set
      {
        // Any value at or past the end wraps to 0, e.g. 1024 becomes 0.
        _tokenPosition = value < _tokens.Length ? value : 0;
      }
    }

    /// <summary>Gets current unscanned token.</summary>
    /// <returns>Current token</returns>
    public LexerToken Token
    {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get
      {
        var token = _tokens[_tokenPosition];
        // A slot is scanned lazily, only once. Going back to a scanned slot reuses its token.
        if (token.Kind == TokenKind.None)
        {
          SourceLexer.GetToken(token);
          // Clearing the following slot makes sure a token left from the previous lap of the ring
          // is rescanned and not reused.
          _tokens[_tokenPosition < _tokens.Length - 1 ? _tokenPosition + 1 : 0].Zero(); // next token zero
        }
        return token;
      }
    }

    /// <summary>Source position.</summary>
    public int SourcePosition => Token.Position;

    /// <summary>Token kind shortcut. </summary>
    public TokenKind TokenKind => Token.Kind;

    /// <summary>Leading trivia width.</summary>
    public int LeadingTriviaWidth { get; set; }

    /// <summary>Sets compilation unit.</summary>
    /// <param name="compilationUnit">Source code.</param>
    public void SetCompilationUnit(CompilationUnit compilationUnit)
    {
      SourceLexer.SetCompilationUnit(compilationUnit);
      LeadingTriviaWidth = 0;
      InitTokens();
    }

    /// <summary>Moves to next token.</summary>
    public LexerToken EatToken()
    {
      // Reading Token first makes sure the current slot is scanned before moving past it.
      var token = Token;
      Position++;
      return token;
    }

    /// <summary>
    /// Every slot gets a fresh token object, so nothing carries over from the previous unit.
    /// </summary>
    private void InitTokens()
    {
      for (int i = 0; i < _tokens.Length; i++)
        _tokens[i] = new LexerToken();
      _tokenPosition = 0;
    }
  }
  #endregion
}

/*
 * Shared state and character helpers for concrete lexers. SetCompilationUnit loads the source
 * text, and subclasses then move _position through it while filling LexerToken objects in
 * GetToken. The helper predicates look at the char at _position without moving, and Error records
 * errors against the current compilation unit.
 */
using FastScript.Utils;
using System.Runtime.CompilerServices;

// remove "is not accessed" warnings
#pragma warning disable CS0169

namespace FastScript.Lexer
{
  /// <summary>Lexer base.</summary>
  public abstract class LexerBase
  {
    private CompilationUnit _compilationUnit;

    private readonly LanguageProviderBase _languageProvider;

    // This is what we are parsing
    protected int _position;
    protected int _size;
    protected string _text;

    public LexerBase(LanguageProviderBase languageProvider)
    {
      _languageProvider = languageProvider;
      Keywords = new Keywords();
      // New lexers return trivia tokens by default. The keyword table starts empty and is filled
      // by Parser.InitKeywords.
      TriviaMode = FastScript.Lexer.TriviaMode.All;
    }

    /// <summary>Get token.</summary>
    /// <param name="token">Token.</param>
    public abstract void GetToken(LexerToken token);

    /// <summary>Trivia mode.</summary>
    public TriviaMode TriviaMode { get; set; }

    /// <summary>Keywords.</summary>
    public Keywords Keywords { get; }

    #region Parser helpers

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected bool crlf() { return _text[_position] == '\r' || _text[_position] == '\n'; }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected bool digit() { return _text[_position] >= '0' && _text[_position] <= '9'; }
    /// <summary>
    /// Letters here are ASCII only, plus '_'. hexletter likewise covers only a-f and A-F, not
    /// digits.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected bool letter() { return _text[_position] >= 'a' && _text[_position] <= 'z' || _text[_position] >= 'A' && _text[_position] <= 'Z' || _text[_position] == '_'; }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected bool hexletter() { return _text[_position] >= 'a' && _text[_position] <= 'f' || _text[_position] >= 'A' && _text[_position] <= 'F'; }

    protected void Error(int pos, string code)
    {
      _languageProvider.Diagnostic.Errors.Add(_compilationUnit, pos, code, false);
    }

    protected char GetChar() { return _text[_position++]; }
    protected char PeekChar() { return _text[_position]; }

    /// <summary>
    /// Consumes digits, letters and '_' from the current position and returns them as one span. The
    /// span is empty if the current char is none of these.
    /// </summary>
    protected CharSpan GetIdent()
    {
      var startPosition = _position;
      while (digit() || letter()) _position++;
      return new CharSpan(_text, startPosition, _position - startPosition);
    }

    /// <summary>Sets input.</summary>
    /// <param name="compilationUnit">Compilation unit.</param>
    public void SetCompilationUnit(CompilationUnit compilationUnit)
    {
      _compilationUnit = compilationUnit;

      // The trailing '\0' lets the helpers read one char past the end without a range check. _size
      // keeps the length without it.
      _text = compilationUnit.SourceCode + "\0";
      _position = 0;
      _size = compilationUnit.SourceCode.Length;
    }
    #endregion
  }
}
#pragma warning restore CS0169

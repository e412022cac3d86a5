using FastScript.Lexer;
using FastScript.Utils;

namespace FastScript
{
  /// <summary>Language: lexer, grammar and messages.</summary>
  public abstract class LanguageProviderBase
  {
    /// <summary>Initializes a new instance of the <see cref="LanguageProviderBase"/> class.</summary>
    protected LanguageProviderBase()
    {
      // This runs before the derived constructor. Diagnostic only stores the reference here, and
      // GetMessage is first called when an error is added, so derived state must be ready by then.
      Diagnostic = new Diagnostic(this);
    }

    /// <summary>Lexer.</summary>
    public LexerBase Lexer { get; protected set; }

    /// <summary>Grammar.</summary>
    public XmlDocument Grammar { get; protected set; }

    /// <summary>Errors found while parsing and interpreting.</summary>
    public Diagnostic Diagnostic { get; }

    /// <summary>Keywords and identifiers are case sensitive.</summary>
    public bool CaseSensitive { get; protected set; }

    /// <summary>Gets the message text of an error code.</summary>
    /// <param name="code">Error code.</param>
    /// <returns>Format string (string.Format placeholders), or null if not found.</returns>
    public abstract string GetMessage(string code);
  }
}

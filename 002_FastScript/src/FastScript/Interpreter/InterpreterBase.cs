using FastScript.Lexer;
using FastScript.Runtime.Types;

namespace FastScript.Interpreter
{
  /// <summary>Interpreter base class.</summary>
  public abstract class InterpreterBase
  {
    /// <summary>
    /// Diagnostic is read through the provider on every access rather than stored here.
    /// </summary>
    public InterpreterBase(LanguageProviderBase languageProvider)
    {
      LanguageProvider = languageProvider;
    }

    /// <summary>Language provider.</summary>
    public LanguageProviderBase LanguageProvider { get; }

    /// <summary>Diagnostic.</summary>
    public Diagnostic Diagnostic => LanguageProvider.Diagnostic;

    /// <summary>Processes parsed compilation units.</summary>
    /// <param name="units">Compilation units.</param>
    /// <param name="typeSystem">Type system.</param>
    public abstract void Parse(CompilationUnit[] units, TypeSystem typeSystem);
  }
}

using FastScript.Ast;

namespace FastScript
{
  /// <summary>Source code file and its AST.</summary>
  public class CompilationUnit
  {
    /// <summary>Initializes a new instance of the <see cref="CompilationUnit"/> class.</summary>
    /// <param name="sourceCode">Source code.</param>
    /// <param name="fileName">File name for messages.</param>
    public CompilationUnit(string sourceCode, string fileName = "")
    {
      // Null arguments become empty strings, so SourceCode and FileName are never null.
      SourceCode = sourceCode ?? "";
      FileName = fileName ?? "";
    }

    /// <summary>Source code.</summary>
    public string SourceCode { get; }

    /// <summary>File name for messages.</summary>
    public string FileName { get; }

    /// <summary>AST root ("program"), null if not parsed or parsing failed.</summary>
    public AstNode AstRoot { get; internal set; }

    /// <summary>Interpreter data of this unit.</summary>
    internal object InternalCache { get; set; }
  }
}

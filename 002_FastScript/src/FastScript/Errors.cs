using System;
using System.Collections;
using System.Collections.Generic;

namespace FastScript
{
  #region ErrorInfo

  /// <summary>Error.</summary>
  public class ErrorInfo
  {
    /// <summary>Initializes a new instance of the <see cref="ErrorInfo"/> class.</summary>
    /// <param name="compilationUnit">Compilation unit.</param>
    /// <param name="pos">Position in source code.</param>
    /// <param name="width">Width in source code.</param>
    /// <param name="code">Error code.</param>
    /// <param name="message">Message.</param>
    public ErrorInfo(CompilationUnit compilationUnit, int pos, int width, string code, string message)
    {
      CompilationUnit = compilationUnit;
      Pos = pos;
      Width = width;
      Code = code;
      Message = message;

      // With no unit, Line and Column stay 0.
      var text = compilationUnit?.SourceCode;
      if (text != null)
      {
        int line = 1, lineStart = 0;
        // Scanning stops at pos or at the end of text. For "ab\ncd" with pos 4, line is 2,
        // lineStart is 3 and Column is 2.
        for (int i = 0; i < pos && i < text.Length; i++)
        {
          var ch = text[i];
          if (ch == '\n' || ch == '\r' && (i + 1 >= text.Length || text[i + 1] != '\n'))
          {
            line++;
            lineStart = i + 1;
          }
        }
        Line = line;
        Column = pos - lineStart + 1;
      }
    }

    /// <summary>Compilation unit (null if unknown).</summary>
    public CompilationUnit CompilationUnit { get; }

    /// <summary>Position in source code.</summary>
    public int Pos { get; }

    /// <summary>Width in source code.</summary>
    public int Width { get; }

    /// <summary>Error code.</summary>
    public string Code { get; }

    /// <summary>Message.</summary>
    public string Message { get; }

    /// <summary>Line (from 1, 0 if unknown).</summary>
    public int Line { get; }

    /// <summary>Column (from 1, 0 if unknown).</summary>
    public int Column { get; }

    /// <summary>Error as "file(line,col): error code: message".</summary>
    public override string ToString()
    {
      // A null unit gives an empty file name, since string concatenation treats null as "".
      return CompilationUnit?.FileName + "(" + Line + "," + Column + "): error " + Code + ": " + Message;
    }
  }
  #endregion

  #region Errors

  /// <summary>Error list.</summary>
  public class Errors : IEnumerable<ErrorInfo>
  {
    private readonly List<ErrorInfo> _errors = new List<ErrorInfo>();
    private readonly Diagnostic _diagnostic;

    /// <summary>Initializes a new instance of the <see cref="Errors"/> class.</summary>
    /// <param name="diagnostic">Diagnostic.</param>
    public Errors(Diagnostic diagnostic)
    {
      _diagnostic = diagnostic;
    }

    /// <summary>Errors count.</summary>
    public int Count => _errors.Count;

    /// <summary>Error at given index.</summary>
    public ErrorInfo this[int index] => _errors[index];

    /// <summary>Adds a lexer or grammar error.</summary>
    /// <param name="compilationUnit">Compilation unit.</param>
    /// <param name="pos">Position in source code.</param>
    /// <param name="code">Error code.</param>
    /// <param name="unique">True (grammar): not added if the unit already has an error at this position
    /// (so backtracking reports one error there); false (lexer): always added.</param>
    public void Add(CompilationUnit compilationUnit, int pos, string code, bool unique)
    {
      // Only the unit and position are compared, not the code, so the first error at a position
      // wins.
      if (unique && _errors.Exists(e => e.CompilationUnit == compilationUnit && e.Pos == pos))
        return;

      _errors.Add(new ErrorInfo(compilationUnit, pos, 0, code, GetMessage(code, null)));
    }

    /// <summary>Adds an error. An error equal to one in the list is not added.</summary>
    /// <param name="compilationUnit">Compilation unit.</param>
    /// <param name="pos">Position in source code.</param>
    /// <param name="width">Width in source code.</param>
    /// <param name="code">Error code.</param>
    /// <param name="args">Message arguments.</param>
    public void Add(CompilationUnit compilationUnit, int pos, int width, string code, params object[] args)
    {
      var message = GetMessage(code, args);
      // The formatted message is compared, so the same code with different arguments at one
      // position is kept. Width is ignored.
      if (_errors.Exists(e => e.CompilationUnit == compilationUnit && e.Pos == pos && e.Code == code && e.Message == message))
        return;

      _errors.Add(new ErrorInfo(compilationUnit, pos, width, code, message));
    }

    /// <summary>Removes all errors.</summary>
    public void Clear()
    {
      _errors.Clear();
    }

    public IEnumerator<ErrorInfo> GetEnumerator()
    {
      return _errors.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    private string GetMessage(string code, object[] args)
    {
      // With no provider, or an unknown code, the code itself becomes the message.
      var format = _diagnostic.LanguageProvider?.GetMessage(code);
      if (format == null)
        return code;

      try
      {
        // Null args become an empty array, so formats without placeholders still work. If the
        // format needs more args than were given, the FormatException is caught and the
        // unformatted text is returned.
        return string.Format(format, args ?? Array.Empty<object>());
      }
      catch (FormatException)
      {
        return format;
      }
    }
  }
  #endregion
}

/*
 * Mutable token that LexerWindow keeps in a fixed buffer and the lexer refills in place. Each Set
 * method overwrites kind, position, width, span and Value together.
 */
using FastScript.Utils;
using System;

namespace FastScript.Lexer
{
  #region LexerToken

  /// <summary>Lexer token.</summary>
  public class LexerToken
  {
    /// <summary>Token kind.</summary>
    public TokenKind Kind { get; private set; }

    /// <summary>Position in source code (including trivia).</summary>
    public int Position { get; private set; }

    /// <summary>Token width.</summary>
    public int Width { get; private set; }

    /// <summary>Token span (excluding trivia).</summary>
    public CharSpan Span { get; private set; }

    /// <summary>Char if Kind == TokenKind.Char.</summary>
    public char Char { get; private set; }

    /// <summary>Keyword if Kind == TokenKind.Keyword.</summary>
    public Keyword Keyword { get; private set; }

    /// <summary>Value</summary>
    public object Value { get; private set; }

    /// <summary>Token to string.</summary>
    /// <returns>String.</returns>
    public override string ToString()
    {
      // Char tokens show their character and other tokens their span; for example, a ';' at 10
      // gives "; {10, Char}".
      return ((Kind == TokenKind.Char ? Char.ToString() : Span) +
        " {" + Position + ", " + Kind + "}");
    }

    /// <summary>
    /// Char and Keyword keep their earlier values, so they are valid only when Kind is Char or
    /// Keyword.
    /// </summary>
    public void Set(TokenKind kind, int pos, int width, CharSpan span)
    {
      Kind = kind;
      Position = pos;
      Width = width;
      Span = span;
      Value = null;
    }

    public void SetValue(TokenKind kind, int pos, int width, CharSpan span, object value)
    {
      Kind = kind;
      Position = pos;
      Width = width;
      Span = span;
      Value = value;
    }

    public void SetChar(
      int pos, int width, CharSpan span, char ch)
    {
      Kind = TokenKind.Char;
      Position = pos;
      Width = width;
      Span = span;
      Char = ch;
      Value = null;
    }

    public void SetKeyword(
      int pos, int width, CharSpan span, Keyword keyword)
    {
      Kind = TokenKind.Keyword;
      Position = pos;
      Width = width;
      Span = span;
      Keyword = keyword;
      Value = null;
    }

    /// <summary>
    /// Marks the slot as not yet read, so that LexerWindow.Token calls GetToken for it.
    /// </summary>
    public void Zero()
    {
      Kind = TokenKind.None;
    }

    /// <summary>
    /// Only Kind changes; every other field keeps its earlier value.
    /// </summary>
    public void Invalid()
    {
      Kind = TokenKind.Invalid;
    }
  }
  #endregion
}

using System.Collections.Generic;
using System.Text;
using FastScript.Utils;

namespace FastScript.Ast
{
  /// <summary>AST node with its position: the interpreter's view of a node or token.</summary>
  /// <remarks>A missing node is a null NodeInfo (IsNull, Name and Text "", no children).</remarks>
  public readonly struct NodeInfo
  {
    private readonly AstNodeBase _node;

    /// <summary>Initializes a new instance of the <see cref="NodeInfo"/> struct.</summary>
    /// <param name="compilationUnit">Compilation unit.</param>
    /// <param name="node">AST node or token.</param>
    /// <param name="pos">Position of the node in the source code.</param>
    public NodeInfo(CompilationUnit compilationUnit, AstNodeBase node, int pos)
    {
      CompilationUnit = compilationUnit;
      _node = node;
      Pos = pos;
    }

    /// <summary>Compilation unit.</summary>
    public CompilationUnit CompilationUnit { get; }

    /// <summary>Position in source code (including leading trivia).</summary>
    public int Pos { get; }

    /// <summary>Width in source code.</summary>
    public int Width => _node?.Width ?? 0;

    /// <summary>True if the node is missing.</summary>
    public bool IsNull => _node == null;

    /// <summary>Node type or token name.</summary>
    public string Name => _node?.Name ?? "";

    /// <summary>Token text, or the texts of the node's tokens without trivia.</summary>
    public string Text
    {
      get
      {
        if (_node is AstToken token)
          return token.Text.ToString();

        var sb = new StringBuilder();
        AppendText(_node, sb);
        return sb.ToString();
      }
    }

    /// <summary>Token value (literals).</summary>
    public object Value => (_node as AstToken)?.Value;

    /// <summary>Position of the first char that is not trivia (for error messages).</summary>
    public int ErrorPos
    {
      get
      {
        int start, end;
        GetErrorSpan(out start, out end);
        return start;
      }
    }

    /// <summary>Width from ErrorPos to the end of the last token that is not trivia.</summary>
    public int ErrorWidth
    {
      get
      {
        int start, end;
        GetErrorSpan(out start, out end);
        return end - start;
      }
    }

    /// <summary>Gets the first direct child with given name.</summary>
    /// <param name="name">Name.</param>
    /// <returns>Child or a null NodeInfo.</returns>
    public NodeInfo GetNode(string name)
    {
      if (_node is AstNode node)
      {
        int pos = Pos;
        for (int i = 0; i < node.Count; i++)
        {
          var child = node[i];
          if (child.Name == name)
            return new NodeInfo(CompilationUnit, child, pos);
          pos += child.Width;
        }
      }

      return new NodeInfo(CompilationUnit, null, Pos);
    }

    /// <summary>Gets direct children.</summary>
    /// <param name="name">Name, or null for all children (trivia and unnamed tokens too).</param>
    /// <returns>Children in source order.</returns>
    public IEnumerable<NodeInfo> GetNodes(string name = null)
    {
      if (_node is AstNode node)
      {
        int pos = Pos;
        for (int i = 0; i < node.Count; i++)
        {
          var child = node[i];
          if (name == null || child.Name == name)
            yield return new NodeInfo(CompilationUnit, child, pos);
          pos += child.Width;
        }
      }
    }

    /// <summary>Checks whether a direct child with given name exists.</summary>
    /// <param name="name">Name.</param>
    /// <returns>True if found.</returns>
    public bool HasNode(string name)
    {
      return !GetNode(name).IsNull;
    }

    private static void AppendText(AstNodeBase node, StringBuilder sb)
    {
      if (node is AstToken token)
      {
        if (token.Name != "trivia")
          sb.Append(token.Text.ToString());
      }
      else if (node is AstNode n)
      {
        for (int i = 0; i < n.Count; i++)
          AppendText(n[i], sb);
      }
    }

    private void GetErrorSpan(out int start, out int end)
    {
      start = -1;
      end = -1;
      FindTokens(_node, Pos, CompilationUnit?.SourceCode, ref start, ref end);

      if (start < 0)
        start = end = Pos;
    }

    // start: text of the first token that is not trivia, end: end of the last such token
    private static void FindTokens(AstNodeBase node, int pos, string source, ref int start, ref int end)
    {
      if (node is AstNode n)
      {
        for (int i = 0; i < n.Count; i++)
        {
          FindTokens(n[i], pos, source, ref start, ref end);
          pos += n[i].Width;
        }
      }
      else if (node is AstToken token && token.Width > 0 && token.Name != "trivia")
      {
        if (start < 0)
        {
          // in TriviaMode.None the width includes the leading trivia and unnamed tokens
          start = pos;
          int textPos = pos + token.Width - token.Text.Length;
          if (source != null && textPos > pos && textPos + token.Text.Length <= source.Length &&
              token.Text == new CharSpan(source, textPos, token.Text.Length))
            start = textPos;
        }
        end = pos + token.Width;
      }
    }
  }
}

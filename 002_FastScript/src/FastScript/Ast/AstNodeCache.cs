using FastScript.Utils;

namespace FastScript.Ast
{
  /// <summary>Creates the nodes and tokens of the AST.</summary>
  public class AstNodeCache
  {
    /// <summary>Clears the cache.</summary>
    public void Clear()
    {
    }

    /// <summary>Adds a completed node.</summary>
    /// <param name="node">Node.</param>
    /// <returns>Node to add to the parent node.</returns>
    public AstNodeBase AddNode(AstNode node)
    {
      return node;
    }

    /// <summary>Creates a token.</summary>
    /// <param name="name">Token name.</param>
    /// <param name="text">Token text.</param>
    /// <param name="width">Width.</param>
    /// <param name="value">Value.</param>
    /// <returns>Token to add to the parent node.</returns>
    public AstNodeBase AddToken(string name, CharSpan text, int width, object value)
    {
      return new AstToken(name, text, width, value);
    }
  }
}

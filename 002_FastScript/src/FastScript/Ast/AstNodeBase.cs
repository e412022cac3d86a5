using FastScript.Utils;

namespace FastScript.Ast
{
  /// <summary>Base class of source code nodes and tokens.</summary>
  public abstract class AstNodeBase
  {
    /// <summary>Name (node type or token name).</summary>
    public string Name { get; set; }

    /// <summary>Width in source code chars (including leading trivia that is not a separate token).</summary>
    public int Width { get; protected set; }

    /// <summary>Converts the node to XML.</summary>
    /// <returns>XML item.</returns>
    public XmlItem ToXmlItem()
    {
      return ToXmlItem(new XmlItem());
    }

    /// <summary>Fills an XML item with the node.</summary>
    /// <param name="item">XML item.</param>
    /// <returns>The item.</returns>
    public abstract XmlItem ToXmlItem(XmlItem item);
  }
}

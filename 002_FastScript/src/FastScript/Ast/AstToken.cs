using FastScript.Utils;

namespace FastScript.Ast
{
  /// <summary>Source code token node.</summary>
  public class AstToken : AstNodeBase
  {
    /// <summary>Initializes a new instance of the <see cref="AstToken"/> class.</summary>
    /// <param name="name">Token name.</param>
    /// <param name="text">Token text.</param>
    /// <param name="width">Width (including leading trivia that is not a separate token).</param>
    /// <param name="value">Value (literals).</param>
    public AstToken(string name, CharSpan text, int width, object value)
    {
      Name = name;
      Text = text;
      Width = width;
      Value = value;
    }

    /// <summary>Text.</summary>
    public CharSpan Text { get; }

    /// <summary>Value (literals).</summary>
    public object Value { get; }

    public override XmlItem ToXmlItem(XmlItem item)
    {
      item.Name = Name ?? "";
      item.SetProp("text", Text.ToString());
      if (Value != null)
        item.SetProp("value", Value.ToString());
      return item;
    }
  }
}

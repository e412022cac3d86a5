/*
 * Grammar node whose Do always fails, so it never matches. Run still returns true for it in the
 * ZeroOrSingle and ZeroOrMany modes.
 */
using FastScript.Ast;
using FastScript.Utils;

namespace FastScript.Parser.Grammar
{
  internal class EolNode : GrammarNode
  {
    public EolNode(XmlItem item, Parser parser) : base(item, parser)
    {
    }

    public override GrammarNode CloneWithProperties(XmlItem props)
    {
      return new EolNode(props, Parser);
    }

    public override bool Do(AstNode outNode)
    {
      return false;
    }
  }
}

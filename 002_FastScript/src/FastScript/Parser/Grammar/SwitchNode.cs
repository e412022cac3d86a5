/*
 * Tries its children in order and takes the first whose Run succeeds, so order matters. A child in
 * an optional mode succeeds even without matching, which ends the choice.
 */
using FastScript.Ast;
using FastScript.Lexer;
using FastScript.Utils;

namespace FastScript.Parser.Grammar
{
  internal class SwitchNode : GrammarNode
  {
    public SwitchNode(XmlItem item, Parser parser) : base(item, parser)
    {
    }

    public override GrammarNode CloneWithProperties(XmlItem props)
    {
      return new SwitchNode(props, Parser);
    }

    public override bool Do(AstNode outNode)
    {
      for (int i = 0; i < Children.Count; i++)
      {
        if (Children[i].Run(outNode))
          return true;
      }

      return false;
    }
  }
}

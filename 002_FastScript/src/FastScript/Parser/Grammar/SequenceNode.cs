/*
 * Runs its children in order and fails at the first child that fails. Undoing the children that
 * already matched is left to the snapshot in the caller's Repeat.
 */
using FastScript.Ast;
using FastScript.Lexer;
using FastScript.Utils;

namespace FastScript.Parser.Grammar
{
  internal class SequenceNode : GrammarNode
  {
    public SequenceNode(XmlItem item, Parser parser) : base(item, parser)
    {
    }

    public override GrammarNode CloneWithProperties(XmlItem props)
    {
      return new SequenceNode(props, Parser);
    }

    public override bool Do(AstNode outNode)
    {
      for (int i = 0; i < Children.Count; i++)
      {
        if (!Children[i].Run(outNode))
        {
          return false;
        }
      }

      return true;
    }
  }
}

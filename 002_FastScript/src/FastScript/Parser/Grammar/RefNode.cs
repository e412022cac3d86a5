/*
 * Stands for one use of a named grammar rule. Do calls that rule's own Run, so the rule's
 * conditions, repeat mode and node creation apply inside this node's.
 */
using FastScript.Ast;
using FastScript.Lexer;
using FastScript.Utils;

namespace FastScript.Parser.Grammar
{
  internal class RefNode : GrammarNode
  {
    private readonly GrammarNode _refNode;

    public GrammarNode Reference => _refNode;

    public RefNode(XmlItem item, GrammarNode refNode, Parser parser) : base(item, parser)
    {
      _refNode = refNode;
    }

    public override GrammarNode CloneWithProperties(XmlItem props)
    {
      return null;
    }

    public override bool Do(AstNode outNode)
    {
      return _refNode.Run(outNode);
    }
  }
}

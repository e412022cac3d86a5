/*
 * Matches a single number token and eats it into the output. Any other token kind fails without
 * consuming anything.
 */
using FastScript.Ast;
using FastScript.Lexer;
using FastScript.Utils;

namespace FastScript.Parser.Grammar
{
  internal class NumberNode : GrammarNode
  {
    public NumberNode(XmlItem item, Parser parser) : base(item, parser)
    {
    }

    public override GrammarNode CloneWithProperties(XmlItem props)
    {
      return new NumberNode(props, Parser);
    }

    public override bool Do(AstNode outNode)
    {
      if (Lexer.TokenKind == TokenKind.Number)
      {
        AddToken(Lexer.EatToken(), outNode);
        return true;
      }

      return false;
    }
  }
}

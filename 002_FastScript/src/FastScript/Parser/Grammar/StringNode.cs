/*
 * Matches a single string literal token and eats it into the output. Any other token kind fails
 * without consuming anything.
 */
using FastScript.Ast;
using FastScript.Lexer;
using FastScript.Utils;
using System;

namespace FastScript.Parser.Grammar
{
  internal class StringNode : GrammarNode
  {
    public StringNode(XmlItem item, Parser parser) : base(item, parser)
    {
    }

    public override GrammarNode CloneWithProperties(XmlItem props)
    {
      return new StringNode(props, Parser);
    }

    public override bool Do(AstNode outNode)
    {
      if (Lexer.TokenKind == TokenKind.String)
      {
        AddToken(Lexer.EatToken(), outNode);
        return true;
      }

      return false;
    }
  }
}

/*
 * Matches the end-of-file token and adds it to the output without eating it. The lexer window
 * therefore stays on Eof, and later Eof checks still see it.
 */
using FastScript.Ast;
using FastScript.Lexer;
using FastScript.Utils;

namespace FastScript.Parser.Grammar
{
  internal class EofNode : GrammarNode
  {
    public EofNode(XmlItem item, Parser parser) : base(item, parser)
    {
    }

    public override GrammarNode CloneWithProperties(XmlItem props)
    {
      return new EofNode(props, Parser);
    }

    public override bool Do(AstNode outNode)
    {
      if (Lexer.TokenKind == TokenKind.Eof)
      {
        AddToken(Lexer.Token, outNode);
        return true;
      }

      return false;
    }
  }
}

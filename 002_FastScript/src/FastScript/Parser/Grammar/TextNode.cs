using FastScript.Ast;
using FastScript.Lexer;
using FastScript.Utils;

namespace FastScript.Parser.Grammar
{
  internal class TextNode : GrammarNode
  {
    public TextNode(XmlItem item, Parser parser) : base(item, parser)
    {
    }

    public override GrammarNode CloneWithProperties(XmlItem props)
    {
      return new TextNode(props, Parser);
    }

    public override bool Do(AstNode outNode)
    {
      int t = Lexer.Position;
      int p = -1;
      int w = 0;

      for (int i = 0; i < Text.Length; i++)
      {
        var token = Lexer.EatToken();
        w += token.Width;

        if (token.Kind != TokenKind.Char || Text[i] != token.Char ||
            (p != -1 && token.Position != p + 1))
        {
          Lexer.Position = t;
          return false;
        }

        p = token.Position;
      }

      AddToken(Text, w, p - Text.Length + 1, outNode);

      return true;
    }
  }
}

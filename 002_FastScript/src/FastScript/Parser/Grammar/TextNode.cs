/*
 * Matches Text as a run of single-char tokens at consecutive source positions. For example, "<="
 * matches '<' at 10 followed by '=' at 11, but not '<' at 10 followed by '=' at 12.
 */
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
      int lexerPosition = Lexer.Position;
      int charPos = -1;
      int width = 0;

      for (int i = 0; i < Text.Length; i++)
      {
        var token = Lexer.EatToken();
        width += token.Width;

        if (token.Kind != TokenKind.Char || Text[i] != token.Char ||
            (charPos != -1 && token.Position != charPos + 1))
        {
          Lexer.Position = lexerPosition;
          return false;
        }

        charPos = token.Position;
      }

      // The stored value is the position of the first char: 11 - 2 + 1 = 10 in that example. An
      // empty Text matches at once, with width 0.
      AddToken(Text, width, charPos - Text.Length + 1, outNode);

      return true;
    }
  }
}

/*
 * Matches one identifier token. An empty Text accepts any identifier; otherwise the token must
 * equal Text, compared exactly or ignoring case depending on the provider's CaseSensitive flag.
 */
using FastScript.Ast;
using FastScript.Lexer;
using FastScript.Utils;
using System;

namespace FastScript.Parser.Grammar
{
  internal class IdentNode : GrammarNode
  {
    public IdentNode(XmlItem item, Parser parser) : base(item, parser)
    {
    }

    public override GrammarNode CloneWithProperties(XmlItem props)
    {
      return new IdentNode(props, Parser);
    }

    public override bool Do(AstNode outNode)
    {
      var token = Lexer.Token;
      if (token.Kind == TokenKind.Ident)
      {
        if (Text == "" || (Parser.LanguageProvider.CaseSensitive ?
            (CharSpan)Text == token.Span :
              string.Compare(Text, token.Span.ToString(), StringComparison.OrdinalIgnoreCase) == 0))
        {
          AddToken(Lexer.EatToken(), outNode);
          return true;
        }
      }

      return false;
    }
  }
}

/*
 * Matches one keyword token by the keyword Id resolved from Text at construction. An empty Text
 * matches any keyword.
 */
using FastScript.Ast;
using FastScript.Lexer;
using FastScript.Utils;
using System;

namespace FastScript.Parser.Grammar
{
  internal class KeywordNode : GrammarNode
  {
    private readonly Keyword _keyword;

    public KeywordNode(XmlItem item, Parser parser) : base(item, parser)
    {
      if (!string.IsNullOrEmpty(Text))
      {
        // The lookup needs the keyword table to be filled already, which Parser.LoadGrammar does
        // before building nodes. An unknown keyword stops grammar loading with an exception.
        _keyword = Lexer.SourceLexer.Keywords.Find(Text, Parser.LanguageProvider.CaseSensitive);
        if (_keyword == null)
          throw new Exception("Keyword " + Text + " not found");
      }
    }

    public override GrammarNode CloneWithProperties(XmlItem props)
    {
      return new KeywordNode(props, Parser);
    }

    public override bool Do(AstNode outNode)
    {
      var token = Lexer.Token;
      if (token.Kind == TokenKind.Keyword)
      {
        if (_keyword == null || token.Keyword.Id == _keyword.Id)
        {
          AddToken(Lexer.EatToken(), outNode);
          return true;
        }
      }

      return false;
    }
  }
}

/*
 * Base of a grammar tree that parses by backtracking over the shared LexerWindow. The constructor
 * reads the node's options from its XML item. Run eats one trivia token, checks the run-if and
 * skip-if conditions, may open a new AstNode, and calls Repeat, which applies the repeat mode
 * around the subclass's Do. A State snapshot brackets each attempt, so a failed Do restores both
 * the lexer and the output node. AddToken folds the widths of unstored tokens into the next stored
 * one.
 */
using FastScript.Ast;
using FastScript.Lexer;
using FastScript.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

#pragma warning disable CS0169

namespace FastScript.Parser.Grammar
{
  internal abstract class GrammarNode
  {
    /// <summary>
    /// Snapshot of the token position, the pending leading width, and the output node's Count and
    /// Width. Restore puts all four back, which undoes the tokens eaten and the children added
    /// since the snapshot.
    /// </summary>
    private readonly struct State
    {
      private readonly LexerWindow _lexer;
      private readonly AstNode _outNode;
      private readonly int _lexerPosition;
      private readonly int _leadingWidth;
      private readonly int _outNodeCount;
      private readonly int _outNodeWidth;

      public State(LexerWindow lexer, AstNode outNode)
      {
        _lexer = lexer;
        _outNode = outNode;

        _lexerPosition = lexer.Position;
        _leadingWidth = lexer.LeadingTriviaWidth;
        _outNodeCount = outNode.Count;
        _outNodeWidth = outNode.Width;
      }

      public void Restore()
      {
        _lexer.Position = _lexerPosition;
        _lexer.LeadingTriviaWidth = _leadingWidth;
        _outNode.Trim(_outNodeCount, _outNodeWidth);
      }
    }

    internal static int count;

    /// <summary>Parser</summary>
    public Parser Parser { get; }

    /// <summary>Lexer</summary>
    public LexerWindow Lexer { get; }

    /// <summary>Diagnostic</summary>
    public Diagnostic Diagnostic => Parser.Diagnostic;

    /// <summary>Trivia mode</summary>
    public TriviaMode TriviaMode => Lexer.SourceLexer.TriviaMode;

    /// <summary>AST XML source</summary>
    public XmlItem SourceItem { get; }

    /// <summary>Name</summary>
    public string Name { get; }

    /// <summary>Repeat mode</summary>
    public RepeatMode Mode { get; }

    /// <summary>Text</summary>
    public string Text { get; }

    /// <summary>Node type</summary>
    public string Node { get; }

    /// <summary>Token added to node</summary>
    public string Add { get; }

    /// <summary>Token added to node</summary>
    public string AddText { get; }

    /// <summary>Error</summary>
    public string Error { get; }

    /// <summary>Recover from error</summary>
    public bool Recover { get; }

    /// <summary>Run due token kind</summary>
    public TokenKind RunIf { get; }

    /// <summary>Run if char is in set</summary>
    public string RunIfChar { get; }

    /// <summary>Run due keyword kind</summary>
    public KeywordKind RunIfKeyword { get; }

    /// <summary>Skip if token type</summary>
    public TokenKind SkipIf { get; }

    /// <summary>Skip if char is in set</summary>
    public string SkipIfChar { get; }

    /// <summary>Skip if keyword kind</summary>
    public KeywordKind SkipIfKeyword { get; }

    /// <summary>Children nodes</summary>
    public List<GrammarNode> Children { get; set; } = new List<GrammarNode>();

    public abstract GrammarNode CloneWithProperties(XmlItem props);

    public GrammarNode(XmlItem item, Parser parser)
    {
      Parser = parser;
      Lexer = parser.Lexer;

      SourceItem = item;
      Name = item.Name;
      Mode = item.GetProp("mod").ParseRepeatMode();
      Text = item.GetProp("text");
      Node = item.GetPropOrNull("node");
      Add = item.GetPropOrNull("add");
      AddText = item.GetPropOrNull("addtext");
      Error = item.GetPropOrNull("err");
      // TextNode always recovers; any other node recovers only when a 'recover' property is
      // present. This matters only when Error is set.
      Recover = item.GetPropOrNull("recover") != null || this is TextNode;

      // A 'runif' value is read first as a token kind and then as a keyword kind. If neither
      // parses, the text itself becomes the set of allowed chars. 'skipif' is read the same way.
      var runIfText = item.GetProp("runif");
      RunIf = runIfText.ParseTokenKind();

      if (runIfText != "" && RunIf == TokenKind.None)
      {
        RunIfKeyword = runIfText.ParseKeywordKind();
        if (RunIfKeyword == KeywordKind.None)
          RunIfChar = runIfText;
      }

      var skipIfText = item.GetProp("skipif");
      SkipIf = skipIfText.ParseTokenKind();

      if (skipIfText != "" && SkipIf == TokenKind.None)
      {
        SkipIfKeyword = skipIfText.ParseKeywordKind();
        if (SkipIfKeyword == KeywordKind.None)
          SkipIfChar = skipIfText;
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool Repeat(AstNode outNode)
    {
      var s = new State(Lexer, outNode);
      switch (Mode)
      {
        case RepeatMode.Single:
          if (!Do(outNode)) { s.Restore(); return false; }
          return true;

        case RepeatMode.ZeroOrSingle:
          if (!Do(outNode)) s.Restore();
          return true;

        // Repeats until Do fails, then restores the snapshot taken before that last attempt. For
        // example, three matches followed by a partial fourth keep the three and drop the fourth's
        // tokens. On success Do has to consume input, or this loop never ends.
        case RepeatMode.ZeroOrMany:
          do { s = new State(Lexer, outNode); } while (Do(outNode));
          s.Restore();
          return true;

        // Same as ZeroOrMany, except that the first match is required; without it the whole call
        // fails.
        case RepeatMode.Many:
          if (!Do(outNode)) { s.Restore(); return false; }
          do { s = new State(Lexer, outNode); } while (Do(outNode));
          s.Restore();
          return true;

        default: return true;
      }
    }

    /// <summary>
    /// Every set run-if condition must hold, and no set skip-if condition may match the current
    /// token.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool CanRun()
    {
      // run if
      if (RunIf != TokenKind.None && Lexer.TokenKind != RunIf)
        return false;

      if (RunIfKeyword != KeywordKind.None)
      {
        if (Lexer.TokenKind != TokenKind.Keyword ||
            Lexer.Token.Keyword.Kind != RunIfKeyword)
          return false;
      }

      if (RunIfChar != null)
      {
        if (Lexer.TokenKind != TokenKind.Char || !RunIfChar.Contains(Lexer.Token.Char))
          return false;
      }

      // skip if
      if (SkipIf != TokenKind.None && Lexer.TokenKind == SkipIf)
        return false;

      if (SkipIfKeyword != KeywordKind.None)
      {
        if (Lexer.TokenKind == TokenKind.Keyword &&
            Lexer.Token.Keyword.Kind == SkipIfKeyword)
          return false;
      }

      if (SkipIfChar != null)
      {
        if (Lexer.TokenKind == TokenKind.Char && SkipIfChar.Contains(Lexer.Token.Char))
          return false;
      }

      return true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal bool Run(AstNode outNode)
    {
      // trivia
      if (TriviaMode == TriviaMode.All && Lexer.TokenKind == TokenKind.Trivia)
      {
        // Only one trivia token is taken here. It is added to the parent before CanRun, so it
        // stays unless a caller restores its snapshot.
        var tok = Lexer.EatToken();
        AddToken("trivia", tok.Span, tok.Width, null, outNode);
      }

      // A node that may not run counts as success only in the optional modes, and no error is
      // logged for it.
      if (!CanRun())
        return Mode == RepeatMode.ZeroOrSingle || Mode == RepeatMode.ZeroOrMany;

      var oldNode = outNode;

      // create new node
      if (Node != null)
        outNode = new AstNode() { Name = Node };

      var ok = Repeat(outNode);

      count++;
      if (ok)
      {
        // The new node is attached only after a successful match, through NodeCache.AddNode, so a
        // failed attempt leaves nothing in the parent.
        if (oldNode != outNode)
          oldNode.Add(Parser.NodeCache.AddNode(outNode));
      }
      else if (Error != null)
      {
        // The error is logged at the current source position even when Recover then turns the
        // failure into success. A recovered node is not attached.
        Diagnostic.Errors.Add(Parser.CompilationUnit, Lexer.SourcePosition, Error, true);
        if (Recover)
          ok = true;
      }
      return ok;
    }

    /// <summary>Abstract node Do</summary>
    public abstract bool Do(AstNode outNode);

    /// <summary>Finds node by type</summary>
    public GrammarNode Find(string name)
    {
      return Children.Where(x => x.Name == name).FirstOrDefault();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected void AddToken(LexerToken token, AstNode outNode)
    {
      AddToken(token.Span, token.Width, token.Value, outNode);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected void AddToken(CharSpan token, int width, object value, AstNode outNode)
    {
      // With no Add name and trivia turned off, the token is not stored. Its width moves into
      // LeadingTriviaWidth instead.
      if (Add == null && TriviaMode == TriviaMode.None)
      {
        Lexer.LeadingTriviaWidth += width;
        return;
      }

      AddToken(Add ?? "nop", AddText ?? token, width, value, outNode);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected void AddToken(string tokenName, CharSpan tokenText, int width, object value, AstNode outNode)
    {
      // Any pending width goes into this token and is then cleared. For example, a pending width
      // of 3 and a token width of 5 give a stored width of 8.
      outNode.Add(Parser.NodeCache.AddToken(tokenName, tokenText, width + Lexer.LeadingTriviaWidth, value));
      Lexer.LeadingTriviaWidth = 0;
    }

    public override string ToString()
    {
      return Name + (string.IsNullOrEmpty(Text) ? "" : " " + Text);
    }
  }
}
#pragma warning restore

/*
 * Builds a grammar tree from the provider's XML grammar and runs it over compilation units.
 * Loading fills the keyword table, creates one node per named rule, and builds each rule's body.
 * It then swaps rule references for merged clones where the properties allow. Parse resets the
 * lexer window and node cache and runs the entry rule on a fresh 'program' node. It keeps the tree
 * only if the rule matched and no errors were logged.
 */
using FastScript.Ast;
using FastScript.Lexer;
using FastScript.Parser.Grammar;
using FastScript.Utils;
using System;

namespace FastScript.Parser
{
  /// <summary>Parser.</summary>
  public class Parser
  {
    private GrammarNode _entryPoint;

    /// <summary>Language provider.</summary>
    public LanguageProviderBase LanguageProvider { get; }

    /// <summary>Lexer.</summary>
    internal LexerWindow Lexer { get; }

    /// <summary>AST node cache.</summary>
    internal AstNodeCache NodeCache { get; }

    /// <summary>Diagnostic.</summary>
    public Diagnostic Diagnostic => LanguageProvider.Diagnostic;

    /// <summary>Current compilation unit.</summary>
    internal CompilationUnit CompilationUnit { get; private set; }

    /// <summary>Initializes a new instance of the <see cref="Parser"/> class.</summary>
    /// <param name="languageProvider">Language provider.</param>
    public Parser(LanguageProviderBase languageProvider)
    {
      LanguageProvider = languageProvider;
      Lexer = new LexerWindow(languageProvider.Lexer);
      NodeCache = new AstNodeCache();

      LoadGrammar(languageProvider.Grammar);
    }

    private void LoadGrammar(XmlDocument grammar)
    {
      var root = grammar.Root;

      // Keywords must be loaded first because KeywordNode constructors look them up.
      InitKeywords(root);

      var xi = root.FindItem("grammar");

      // If no named rule matches 'entrypoint', the entry point stays null and Parse always fails.
      _entryPoint = CreateGrammarNodes(xi).Find(xi.GetProp("entrypoint"));
    }

    private void InitKeywords(XmlItem root)
    {
      var keywords = root.FindItem("keywords");
      for (int i = 0; i < keywords.Count; i++)
      {
        var xi = keywords[i];
        // Each child item is one keyword: its name is the keyword text, and its 'kind' property
        // gives the kind.
        Lexer.SourceLexer.Keywords.Add(xi.Name, xi.GetProp("kind").ParseKeywordKind());
      }
    }

    private GrammarNode CreateGrammarNodes(XmlItem root)
    {
      var node = new SequenceNode(root, this);

      // Every named rule gets a node before any body is built, so a rule can refer to one defined
      // later.
      for (int i = 0; i < root.Count; i++)
        node.Children.Add(CreateNamedNode(root[i]));

      for (int i = 0; i < root.Count; i++)
      {
        var item = root[i];
        // For a rule collapsed by CreateNamedNode, the source item is the merged copy. When that
        // copy has no Parent, the body is read from the rule's single child item.
        if (node.Children[i].SourceItem.Parent == null)
          item = item[0];
        CreateGrammarNodes(node.Children[i], item, node);
      }

      ReplaceRefNodes(node);

      return node;
    }

    private void CreateGrammarNodes(GrammarNode node, XmlItem item, GrammarNode grammarRoot)
    {
      for (int i = 0; i < item.Count; i++)
      {
        var xi = item[i];
        var n = CreateGrammarNode(xi.Name, xi, grammarRoot);
        node.Children.Add(n);
        CreateGrammarNodes(n, xi, grammarRoot);
      }
    }

    private GrammarNode CreateGrammarNode(string nodeType, XmlItem xi, GrammarNode grammarRoot)
    {
      // built-in nodes
      switch (nodeType)
      {
        // Built-in names are checked first, so a rule named like a built-in cannot be referenced.
        case "text": return new TextNode(xi, this);
        case "keyword": return new KeywordNode(xi, this);
        case "ident": return new IdentNode(xi, this);
        case "number": return new NumberNode(xi, this);
        case "string": return new StringNode(xi, this);
        case "eol": return new EolNode(xi, this);
        case "eof": return new EofNode(xi, this);
        case "sequence": return new SequenceNode(xi, this);
        case "switch": return new SwitchNode(xi, this);
      }

      // Without a rule list, as when CreateNamedNode calls this, other names give null instead of
      // an exception.
      if (grammarRoot != null)
      {
        // [ref] user created nodes
        foreach (var item in grammarRoot.Children)
          if (item.Name == nodeType)
            return new RefNode(xi, item, this);

        throw new Exception("Invalid grammar: node " + nodeType + " not found.");
      }

      return null;
    }

    /// <summary>Parse using grammar.</summary>
    /// <param name="compilationUnit">Compilation unit.</param>
    public bool Parse(CompilationUnit compilationUnit)
    {
      CompilationUnit = compilationUnit;
      Lexer.SetCompilationUnit(compilationUnit);
      NodeCache.Clear();

      var root = new AstNode();
      root.Name = "program";

      // A logged error makes Parse fail even when the node that logged it recovered.
      if (_entryPoint != null &&
          _entryPoint.Run(root) &&
        Diagnostic.Errors.Count == 0)
      {
        compilationUnit.AstRoot = root;
        return true;
      }

      compilationUnit.AstRoot = null;
      return false;
    }

    private GrammarNode CreateNamedNode(XmlItem item)
    {
      GrammarNode node = null;
      // A rule with one child whose properties merge with the rule's becomes a node of that
      // child's built-in type. Any other rule becomes a sequence.
      if (item.Count == 1)
      {
        // eg. <item node="id" text="id" ident/>
        var props = MergeProperties(item, item[0]);
        if (props != null)
          node = CreateGrammarNode(item[0].Name, props, null);
      }

      if (node == null)
        node = new SequenceNode(item, this);

      return node;
    }

    // [ref] replaces reference nodes with the nodes they refer to
    private void ReplaceRefNodes(GrammarNode node)
    {
      for (int i = 0; i < node.Children.Count; i++)
      {
        var item = node.Children[i];
        if (item is RefNode refNode)
          node.Children[i] = ReplaceRefNode(refNode) ?? refNode;
        ReplaceRefNodes(item);
      }
    }

    private GrammarNode ReplaceRefNode(RefNode refNode)
    {
      var node = refNode.Reference;
      var props = MergeProperties(refNode.SourceItem, node.SourceItem);
      if (props == null)
        return null;

      var newNode = node.CloneWithProperties(props);
      newNode.Children = node.Children;
      return newNode;
    }

    private XmlItem MergeProperties(XmlItem item1, XmlItem item2)
    {
      var xprops = new XmlItem();
      xprops.Name = item1.Name;
      item1.CopyPropsTo(xprops);

      foreach (var item in item2.Properties)
      {
        // A key set on both items, or a 'mod' on either, refuses the merge. For example,
        // {node="id"} with {text="x"} merges.
        if (xprops.GetProp(item.Key) != "")
          return null;
        xprops.SetProp(item.Key, item.Value);
      }

      if(xprops.GetProp("mod") != "")
        return null;

      return xprops;
    }
  }
}

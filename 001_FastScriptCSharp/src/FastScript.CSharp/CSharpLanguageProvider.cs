using System;
using System.Collections.Generic;
using System.IO;
using FastScript.Utils;

namespace FastScript.CSharp;

/// <summary>C# language: lexer, grammar and messages.</summary>
public class CSharpLanguageProvider : LanguageProviderBase
{
    private const string GrammarResource = "FastScript.CSharp.CSharpGrammar.xml";
    private const string MessagesResource = "FastScript.CSharp.Messages.txt";

    private readonly Dictionary<string, string> _messages = new Dictionary<string, string>();

    /// <summary>Initializes a new instance of the <see cref="CSharpLanguageProvider"/> class.</summary>
    public CSharpLanguageProvider()
    {
        CaseSensitive = true;
        Lexer = new CSharpLexer(this);

        Grammar = new XmlDocument();
        using (var stream = OpenResource(GrammarResource))
            Grammar.Load(stream);

        // one line per code: "csNN<TAB>message with {0} placeholders"
        using (var reader = new StreamReader(OpenResource(MessagesResource)))
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                int tab = line.IndexOf('\t');
                if (tab > 0)
                    _messages[line.Substring(0, tab).Trim()] = line.Substring(tab + 1);
            }
        }
    }

    /// <summary>Gets the message text of an error code.</summary>
    /// <param name="code">Error code.</param>
    /// <returns>Format string, or null if not found.</returns>
    public override string GetMessage(string code)
    {
        return code != null && _messages.TryGetValue(code, out var message) ? message : null;
    }

    private static Stream OpenResource(string name)
    {
        return typeof(CSharpLanguageProvider).Assembly.GetManifestResourceStream(name) ??
            throw new InvalidOperationException("Resource " + name + " not found.");
    }
}

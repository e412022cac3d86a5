using System;
using System.IO;
using System.Linq;
using System.Reflection;
using FastScript;
using FastScript.CSharp;
using FastScript.Runtime.Types;

namespace RunScript
{
  /// <summary>The host: compiles a C# script file and runs it.</summary>
  public static class Program
  {
    /// <summary>Assemblies whose public types scripts can use.</summary>
    public static readonly string[] BaseLibrary = { "System.Private.CoreLib", "System.Runtime", "System.Console", "System.Collections", "System.Linq" };

    /// <summary>Usage: RunScript script.cs [args...]</summary>
    public static int Main(string[] args)
    {
      if (args.Length == 0)
      {
        Console.Error.WriteLine("usage: RunScript script.cs [args...]");
        return 2;
      }

      var typeSystem = Compile(File.ReadAllText(args[0]), args[0]);
      var errors = typeSystem.LanguageProvider.Diagnostic.Errors;
      foreach (var error in errors)
        Console.WriteLine(error);
      if (errors.Count > 0)
        return 1;

      Run(typeSystem, args.Skip(1).ToArray());
      return 0;
    }

    /// <summary>Parses and interprets C# source; its errors are in the type system's LanguageProvider.Diagnostic.</summary>
    /// <param name="source">Source code.</param>
    /// <param name="fileName">File name for messages.</param>
    /// <param name="hostAssemblies">Names of further assemblies whose public types the script can use.</param>
    public static TypeSystem Compile(string source, string fileName, params string[] hostAssemblies)
    {
      var languageProvider = new CSharpLanguageProvider();
      var typeSystem = new TypeSystem(languageProvider);
      var assemblies = BaseLibrary.Concat(hostAssemblies).ToArray();
      foreach (var name in assemblies)
        Assembly.Load(name);
      new ReflectionTypeProvider(typeSystem) { IncludeAssemblies = assemblies }.LoadTypes();

      var unit = new CompilationUnit(source, fileName);
      if (new FastScript.Parser.Parser(languageProvider).Parse(unit))
        new CSharpInterpreter(languageProvider).Parse(new[] { unit }, typeSystem);

      return typeSystem;
    }

    /// <summary>Runs the script's top-level statements or, where there are none, the static Main of a script class.</summary>
    public static void Run(TypeSystem typeSystem, string[] args)
    {
      const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
      var main = typeSystem.Types["_top_level_class"]?.GetMethod("Main", flags) ??
        typeSystem.Types.Select(type => type.GetMethod("Main", flags)).FirstOrDefault(method => method != null);
      main?.Invoke(null, main.Parameters.Count == 0 ? Array.Empty<object>() : new object[] { args });
    }
  }
}

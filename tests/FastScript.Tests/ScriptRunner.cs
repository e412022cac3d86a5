using System;
using System.IO;
using System.Linq;
using FastScript.Runtime.Types;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FastScript.Tests
{
  /// <summary>Compiles and runs script source through the example host's wiring.</summary>
  internal static class ScriptRunner
  {
    /// <summary>Compiles the source, asserts there are no errors, runs it and returns what it printed.</summary>
    public static string Run(string source, params string[] hostAssemblies)
    {
      var typeSystem = RunScript.Program.Compile(source, "test.cs", hostAssemblies);
      // Compile errors fail the test before anything runs.
      Assert.Empty(Errors(typeSystem));
      var output = new StringWriter();
      var console = Console.Out;
      // Console.Out is process-wide, which is why test parallelization is turned off for this
      // assembly. The finally block restores it even when the script throws.
      Console.SetOut(output);
      try
      {
        RunScript.Program.Run(typeSystem, Array.Empty<string>());
      }
      finally
      {
        Console.SetOut(console);
      }
      // Newlines are normalized so expected strings do not depend on the platform.
      return output.ToString().Replace("\r\n", "\n");
    }

    /// <summary>Compiles the source and returns its errors as "test.cs(line,col): error code: message".</summary>
    public static string[] Errors(string source)
    {
      return Errors(RunScript.Program.Compile(source, "test.cs"));
    }

    private static string[] Errors(TypeSystem typeSystem)
    {
      return typeSystem.LanguageProvider.Diagnostic.Errors.Select(e => e.ToString()).ToArray();
    }
  }
}

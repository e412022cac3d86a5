using Xunit;

namespace FastScript.Tests
{
  public class DiagnosticTests
  {
    [Fact]
    public void SemanticErrorIsReportedOnceAtItsPosition()
    {
      Assert.Equal(new[] { "test.cs(2,26): error cs69: The name 'b' does not exist in the current context" },
        ScriptRunner.Errors("int a = 1;\nSystem.Console.WriteLine(b);"));
      // The same text with b declared runs, so the only error was the unknown name.
      Assert.Equal("1\n", ScriptRunner.Run("int b = 1;\nSystem.Console.WriteLine(b);"));
    }

    [Fact]
    public void FlowAnalysisErrorIsReported()
    {
      // Without an else branch, a call with a <= 0 falls off the end of F.
      Assert.Equal(new[] { "test.cs(1,22): error cs117: Not all code paths return a value" },
        ScriptRunner.Errors("class P { static int F(int a) { if (a > 0) return 1; } static void Main() { } }"));
      Assert.Equal("2\n", ScriptRunner.Run("int F(int a) { if (a > 0) return 1; return 2; }\nSystem.Console.WriteLine(F(0));"));
      // each switch section starts from the state before the switch, not from the sections before it
      Assert.Equal(new[] { "test.cs(3,26): error cs128: Use of unassigned variable 's'" },
        ScriptRunner.Errors("int k = 3; string s;\nswitch (k) { case 1: s = \"a\"; break; case 2: s = \"b\"; break; }\nSystem.Console.WriteLine(s);"));
      // The default throws, so every path that reaches the print has assigned s.
      Assert.Equal("b\n", ScriptRunner.Run("int k = 2; string s;\nswitch (k) { case 1: s = \"a\"; break; case 2: s = \"b\"; break; default: throw new System.Exception(); }\nSystem.Console.WriteLine(s);"));
      // a logical operation outside a condition, and a return in a called local function, leave the code after them checked
      Assert.Equal(new[] { "test.cs(1,37): error cs128: Use of unassigned variable 'u'" },
        ScriptRunner.Errors("bool b = 1 > 0 && 2 > 1; int u; b = u > 0;"));
      Assert.Equal(new[] { "test.cs(1,92): error cs128: Use of unassigned variable 'z'" },
        ScriptRunner.Errors("class P { static void G(out int r) { int Sq(int x) { return x * x; } r = Sq(2); int z; r = z; } static void Main() { } }"));
    }

    [Theory]
    // a property accessor's flow analysis result was read backwards, so the setter was never checked
    [InlineData("class P { int A { get { return 1; } set { int x; System.Console.WriteLine(x); } } static void Main() { } }",
      "(1,75): error cs128: Use of unassigned variable 'x'")]
    // new of an abstract type went on to bind a constructor
    [InlineData("abstract class A { }\nclass P { static void Main() { var a = new A(1); } }",
      "(2,45): error cs135: Cannot create an instance of an abstract type or interface")]
    [InlineData("class P { P(string s) { } static void Main() { var p = new P(1); } }",
      "(1,61): error cs65: No overload for 'P' matches the given arguments")]
    [InlineData("abstract class A { public abstract void F(); public abstract void G(); }\nclass P : A { static void Main() { } }",
      "(2,7): error cs120: The type does not implement the inherited abstract members: F, G")]
    [InlineData("class P { static void Main() { var l = new Lst<int>(); } }",
      "(1,44): error cs69: The name 'Lst' does not exist in the current context")]
    [InlineData("class P { static void Main() { foreach (var i in 5) { } } }",
      "(1,50): error cs63: Cannot implicitly convert type 'int' to 'System.Collections.IEnumerable'")]
    // elements of an array initializer without a size were not checked
    [InlineData("class P { static void Main() { int[] a = new int[] { \"s\" }; } }",
      "(1,54): error cs63: Cannot implicitly convert type 'string' to 'int'")]
    // a declaration or assignment that failed its check left the variable unassigned for flow analysis
    [InlineData("class P { static void Main() { int y = \"s\"; y++; } }",
      "(1,36): error cs63: Cannot implicitly convert type 'string' to 'int'")]
    [InlineData("class P { static void Main() { int y; y = \"s\"; System.Console.WriteLine(y); } }",
      "(1,41): error cs63: Cannot implicitly convert type 'string' to 'int'")]
    public void MistakeGivesOneErrorWithFittingMessage(string source, string error)
    {
      // Each source must give exactly one error, so an error that cascades into a second one fails
      // the test.
      Assert.Equal(new[] { "test.cs" + error }, ScriptRunner.Errors(source));
    }
  }
}

/*
 * Checks the script entry points: top-level statements run even when the classes they use are
 * declared after them. A static Main runs when there are none. Syntax errors carry file, line and
 * column.
 */
using Xunit;

namespace FastScript.Tests
{
  public class RunScriptTests
  {
    [Fact]
    public void TopLevelStatementsAndClassesRunAndPrint()
    {
      var output = ScriptRunner.Run(@"using System;
var g = new Greeter(""x"");
for (int i = 0; i < 2; i++)
    Console.WriteLine(g.Greet(i));
class Greeter
{
    private readonly string _name;
    public Greeter(string name) { _name = name; }
    public string Greet(int n) => _name + n;
}");
      Assert.Equal("x0\nx1\n", output);
    }

    [Fact]
    public void StaticMainRunsWhenThereAreNoTopLevelStatements()
    {
      Assert.Equal("main\n", ScriptRunner.Run("class P { static void Main() { System.Console.WriteLine(\"main\"); } }"));
    }

    [Fact]
    public void SyntaxErrorIsReportedWithLineAndColumn()
    {
      Assert.Equal(new[] { "test.cs(2,1): error cs10: ; expected" }, ScriptRunner.Errors("int x = 5\nSystem.Console.WriteLine(x);"));
    }
  }
}

/*
 * Checks that the lexer gives literals their C# types and values and reports malformed input with
 * a code and the position where the bad token starts.
 */
using Xunit;

namespace FastScript.Tests
{
  public class LexerTests
  {
    [Fact]
    public void LiteralsHaveTheirCSharpTypesAndValues()
    {
      var output = ScriptRunner.Run(@"using System;
Console.WriteLine(0x1F + "" "" + 10u.GetType().Name + "" "" + 10L.GetType().Name + "" "" + 10UL.GetType().Name + "" "" + 4000000000.GetType().Name);
Console.WriteLine(1.5f.GetType().Name + "" "" + 1e3 + "" "" + 3.25m.GetType().Name + "" "" + 'x'.GetType().Name);
Console.WriteLine(""a\tb\\c\""d\u0041"" + @""x""""y\n""); /* comment */ // comment");
      // 4000000000 does not fit in int, so it becomes UInt32. In the verbatim string, "" is one
      // quote and \n stays a backslash and an n.
      Assert.Equal("31 UInt32 Int64 UInt64 UInt32\nSingle 1000 Decimal Char\na\tb\\c\"dAx\"y\\n\n", output);
    }

    /// <summary>
    /// "int x = 1; " is 11 characters, so the comment is reported at column 12. The # sits at
    /// column 11.
    /// </summary>
    [Theory]
    [InlineData("var s = \"abc", "test.cs(1,9): error cs1: Newline in constant: unterminated string literal")]
    [InlineData("var c = 'ab';", "test.cs(1,9): error cs8: A character literal must contain exactly one character")]
    [InlineData("int x = 1; /* never", "test.cs(1,12): error cs3: End-of-file found, '*/' expected")]
    [InlineData("int x = 09a;", "test.cs(1,9): error cs4: Invalid number")]
    [InlineData("int y = 1 # 2;", "test.cs(1,11): error cs9: Unexpected character")]
    public void LexerErrorsHaveCodeAndPosition(string source, string error)
    {
      Assert.Contains(error, ScriptRunner.Errors(source));
    }
  }
}

/*
 * Checks C# expression rules by running small scripts and comparing what they print: operator
 * precedence, numeric promotion, string concatenation, short-circuiting, nullable lifting, casts
 * and operand type errors. Eval prefixes "using System;" and trims trailing newlines, so the
 * expected strings carry no final "\n".
 */
using Xunit;

namespace FastScript.Tests
{
  public class ExpressionTests
  {
    private static string Eval(string statements)
    {
      // TrimEnd removes every trailing newline but no leading ones. Output "\nTrue\n" therefore
      // becomes "\nTrue".
      return ScriptRunner.Run("using System;\n" + statements).TrimEnd('\n');
    }

    [Fact]
    public void ExpressionsPrintWhatCSharpPrints()
    {
      var output = Eval(@"int i = 7; long l = 2; string s = null; int[] a = new int[] { 1, 2 };
const int K = 3 * 4 + 1;
Console.WriteLine(i / 2 + l * K % 5 - (i << 2 | 1 ^ 3));
Console.WriteLine(i > 3 && !(s != null) ? ""yes"" : ""no"");
Console.WriteLine((s ?? ""d"") + s?.Length + i is string);
a[1]++; ++a[0]; a[0] *= 10; s ??= ""x"";
Console.WriteLine(a[0] + a[1] + s + (i as object as string == null) + typeof(int).Name);");
      // Traced: K is 13. 7/2 is 3, 2*13%5 is 1, and 7<<2 is 28 with 28|(1^3) giving 30, so the
      // result is -26. "is" binds looser than +, so the whole "d7" string is tested: True. a
      // becomes {20, 3}, and 20+3 is added before the string: 23.
      Assert.Equal("-26\nyes\nTrue\n23xTrueInt32", output);
    }

    /// <summary>
    /// uint plus int promotes to long, giving -2. uint minus the constant 5 stays uint and wraps to
    /// 4294967294. char plus int gives the int 98. Concatenation runs left to right, so "x"+1+2 is
    /// "x12".
    /// </summary>
    [Theory]
    [InlineData("int i = 1; long l = 2; Console.WriteLine((i + l).GetType());", "System.Int64")]
    [InlineData("int i = 7; Console.WriteLine(i / 2);", "3")]
    [InlineData("uint u = 3; int i = -5; Console.WriteLine(u + i);", "-2")]
    [InlineData("uint u = 3; Console.WriteLine(u - 5);", "4294967294")]
    [InlineData("char c = 'a'; Console.WriteLine(c + 1);", "98")]
    [InlineData("double d = 2.5; Console.WriteLine(\"x\" + 1 + 2 + d + 'c' + true);", "x122.5cTrue")]
    public void NumericPromotionAndConcatenation(string statements, string expected)
    {
      Assert.Equal(expected, Eval(statements));
    }

    [Fact]
    public void RightSideDoesNotRunWhenShortCircuited()
    {
      // No "F" or "G" line may appear. A skipped ?. call also skips evaluating its argument,
      // including a delegate field called through ?.
      var output = Eval(@"string s = ""x""; W w = null;
Console.WriteLine(false && F() || true || F());
Console.WriteLine(s ?? G()); Console.WriteLine(w?.M(G()) == null); s ??= G(); Console.WriteLine(w?.D(G()) == null);
static bool F() { Console.WriteLine(""F""); return true; }
static string G() { Console.WriteLine(""G""); return ""g""; }
class W { public string M(string a) => a; public Conv D; }
delegate string Conv(string a);");
      Assert.Equal("True\nx\nTrue\nTrue", output);
    }

    /// <summary>
    /// Arithmetic with a null operand yields null, while a comparison with null yields False.
    /// WriteLine of a null int? prints an empty line.
    /// </summary>
    [Theory]
    [InlineData("int? a = 5, b = null; Console.WriteLine((a + b == null) + \" \" + (b < 1) + \" \" + (a * 2 + 1));", "True False 11")]
    [InlineData("int? b = null; Console.WriteLine(-b); Console.WriteLine(-b == null);", "\nTrue")]
    [InlineData("DateTime? d = new DateTime(2020, 5, 6), n = null; Console.WriteLine(d?.Year + \" \" + (n?.Year ?? -1));", "2020 -1")]
    [InlineData("TimeSpan? t = TimeSpan.FromSeconds(2); Console.WriteLine(((TimeSpan)t).TotalSeconds);", "2")]
    public void NullableOperandsWithAndWithoutNull(string statements, string expected)
    {
      Assert.Equal(expected, Eval(statements));
    }

    /// <summary>
    /// Double-to-int casts truncate toward zero. (byte)300 wraps to 44. Compound assignment on byte
    /// wraps 260 to 4. The negated literals 2147483648 and 9223372036854775808 are accepted as the
    /// minimum values.
    /// </summary>
    [Theory]
    [InlineData("double d = 3.9; Console.WriteLine((int)d + \" \" + (int)-d);", "3 -3")]
    [InlineData("int i = 300; Console.WriteLine((byte)i);", "44")]
    [InlineData("int m = -2147483648; Console.WriteLine(m + \" \" + -9223372036854775808);", "-2147483648 -9223372036854775808")]
    [InlineData("byte b = 250; b += 10; char c = 'a'; c += (char)2; Console.WriteLine(b + \" \" + c);", "4 c")]
    public void CastsWrapAndTruncate(string statements, string expected)
    {
      Assert.Equal(expected, Eval(statements));
    }

    [Fact]
    public void OperandTypesThatDoNotFitAreErrors()
    {
      // Column 9 is where "true" starts after "var x = ", so the error points at the start of the
      // binary expression.
      Assert.Equal(new[] { "test.cs(1,9): error cs103: The operator cannot be applied to operands of these types" },
        ScriptRunner.Errors("var x = true + 1;"));
    }
  }
}

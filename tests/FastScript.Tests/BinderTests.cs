/*
 * Checks that scripts pick C# overloads and that failed bindings give positioned errors, comparing
 * printed output or the error list.
 */
using Xunit;

namespace FastScript.Tests
{
  public class BinderTests
  {
    [Fact]
    public void OverloadResolutionPicksTheBestMember()
    {
      var output = ScriptRunner.Run(@"using System;
Console.WriteLine(C.M(1) + "" "" + C.M(1L) + "" "" + C.M(1.5f) + "" "" + C.P() + "" "" + C.P(1, 2) + "" "" + C.D(1) + "" "" + C.D(1, 5));
class C
{
    public static string M(int x) => ""int"";
    public static string M(long x) => ""long"";
    public static string M(double x) => ""double"";
    public static int P(params int[] a) => a.Length;
    public static int D(int a, int b = 10) => a + b;
}");
      // Exact int and long matches win, float 1.5f widens to double, P() gives an empty params
      // array (0), D(1) fills b with 10 (11) and D(1, 5) gives 6.
      Assert.Equal("int long double 0 2 11 6\n", output);
    }

    [Fact]
    public void BindingFailuresAreReported()
    {
      var errors = ScriptRunner.Errors(@"C.A(1, 1);
C.M(""x"");
var d = System.Enum.Parse<string>(""x"");
class C
{
    public static void A(int x, double y) { }
    public static void A(double x, int y) { }
    public static void M(int x) { }
}");
      Assert.Equal(new[]
      {
        "test.cs(1,4): error cs66: The call to 'A' is ambiguous between several overloads",
        "test.cs(2,4): error cs65: No overload for 'M' matches the given arguments",
        "test.cs(3,34): error cs67: The arguments or type arguments given for 'Parse' are not valid"
      }, errors);
    }
  }
}

/*
 * Checks how host code uses compiled script types. Compile builds the source, requires no
 * diagnostics and returns the named ScriptTypeInfo. The tests then create instances, call methods,
 * read and write fields and properties, and put script objects into .NET collections. They also
 * read diagnostic codes, messages and positions, and check how constructors bind host arguments.
 */
using System.Collections.Generic;
using System.Linq;
using FastScript.Runtime.Types;
using Xunit;

namespace FastScript.Tests
{
  public class HostingTests
  {
    private static ScriptTypeInfo Compile(string source, string typeName)
    {
      var typeSystem = RunScript.Program.Compile(source, "test.cs");
      Assert.Empty(typeSystem.LanguageProvider.Diagnostic.Errors);
      return (ScriptTypeInfo)typeSystem.Types[typeName];
    }

    [Fact]
    public void HostCreatesScriptObjectsCallsMembersAndReadsDiagnostics()
    {
      var type = Compile(@"public class Point
{
    public int X;
    public static int Count = 3;
    public int Y { get; set; }
    public Point() { X = 1; Y = 2; }
    public Point(int x, int y) { X = x; Y = y; }
    public int Sum() => X + Y;
    public static bool Split(int v, out int half, ref int acc) { half = v / 2; acc += v; return v % 2 == 0; }
    public override string ToString() => ""("" + X + "","" + Y + "")"";
    public override bool Equals(object o) => o is Point p && p.X == X && p.Y == Y;
    public override int GetHashCode() => X * 31 + Y;
}", "Point");
      var p = type.CreateInstance();
      var q = type.CreateInstance(3, 4);
      // The parameterless constructor sets X 1 and Y 2, so Sum gives 3. The (3,4) instance gives
      // 7.
      Assert.Equal(3, type.GetMethod("Sum").Invoke(p, new object[0]));
      Assert.Equal(7, type.GetMethod("Sum").Invoke(q, new object[0]));
      var args = new object[] { 7, null, 10 };
      // Split(7, out, ref 10) sets half = 3 and acc = 17 and returns false because 7 is odd. The
      // out and ref results are written back into the args array.
      Assert.Equal(false, type.GetMethod("Split").Invoke(null, args));
      Assert.Equal(new object[] { 7, 3, 17 }, args);
      type.GetField("X").SetValue(q, 9);
      type.GetProperty("Y").SetValue(q, 11, null);
      type.GetField("Count").SetValue(null, 8);
      Assert.Equal(new object[] { 9, 11, 8 }, new[] { type.GetField("X").GetValue(q), type.GetProperty("Y").GetValue(q, null), type.GetField("Count").GetValue(null) });
      // .NET concatenation uses the script's ToString override. The hash is 9*31+11 = 290.
      Assert.Equal("(9,11) 290", q + " " + q.GetHashCode());
      // HashSet uses the script Equals and GetHashCode overrides, so q and the new (9,11) instance
      // count as one element.
      Assert.Equal(2, new HashSet<object> { p, q, type.CreateInstance(9, 11) }.Count);

      var errors = RunScript.Program.Compile("class A\n{\n  void M() { int x = \"s\"; Foo(); }\n}", "test.cs").LanguageProvider.Diagnostic.Errors;
      // Column 18 is the variable name x, not the string initializer. Column 27 is the start of
      // Foo.
      Assert.Equal(new[] { "cs63 Cannot implicitly convert type 'string' to 'int' 3 18", "cs69 The name 'Foo' does not exist in the current context 3 27" },
        errors.Select(e => e.Code + " " + e.Message + " " + e.Line + " " + e.Column));
    }

    [Fact]
    public void CreateInstanceBindsScriptObjectsDefaultsAndParams()
    {
      var type = Compile(@"public class Opt
{
    public string S;
    public Opt(Opt other) { S = ""copy "" + other.S; }
    public Opt(int a, string b = ""d"") { S = a + b; }
    public Opt(string head, params int[] rest) { S = head + rest.Length; }
    public Opt(double a, int b = 2, params int[] rest) { S = a + "" "" + b + rest.Length; }
}", "Opt");
      string S(params object[] args) => (string)type.GetField("S").GetValue(type.CreateInstance(args));
      // Traced: 1 picks the exact int overload with default "d" over the double one. "h" with no
      // extras gives an empty params array. An int[] argument is passed as the params array
      // itself. 1.5 picks the double overload with b = 2 and no rest.
      Assert.Equal(new[] { "1d", "1x", "h3", "h0", "h2", "copy 1d", "1.5 20" },
        new[] { S(1), S(1, "x"), S("h", 1, 2, 3), S("h"), S("h", new[] { 4, 5 }), S(type.CreateInstance(1)), S(1.5) });
      // constructors are not inherited
      var sub = Compile("public class A { public A(int a) { } public A(string s) { } }\npublic class B : A { public B() : base(1) { } }", "B");
      // B gets only its own parameterless constructor, not A's two.
      Assert.Equal(new[] { 0 }, sub.GetConstructors().Select(c => c.Parameters.Count));
    }

    [Fact]
    public void ObjectWithoutToStringOverrideShowsItsTypeNameToDotNet()
    {
      // Without a ToString override, both direct concatenation and string.Join print the script
      // type's own name.
      Assert.Equal("Plain Derived,Plain\n", ScriptRunner.Run(@"using System;
Console.WriteLine(new Plain() + "" "" + string.Join("","", new object[] { new Derived(), new Plain() }));
class Plain { }
class Derived : Plain { }"));
    }
  }
}

/*
 * Runs class scripts and asserts on their printed output or their error list. Together they cover
 * inheritance, virtual and explicit interface dispatch, constructor chaining, static constructors,
 * partial classes, nested types, indexers, ref/out/in parameters, params and optional arguments.
 * Other cases check that overrides and abstract or interface members are checked, and that private
 * base members are hidden from derived classes.
 */
using Xunit;

namespace FastScript.Tests
{
  public class ClassTests
  {
    [Fact]
    public void ClassesMembersInheritanceAndInterfacesRun()
    {
      var output = ScriptRunner.Run(@"using System;
using System.Collections.Generic;
using Zoo;

Animal a = new Dog(""rex"");
Console.WriteLine(a + "" "" + a.Speak() + "" "" + a.Legs + "" "" + Counter.Count);
IPet p = new Dog(""max"", 3);
Console.WriteLine(p.Legs + "" "" + p.Play() + "" "" + ((IPet)a).Play());
Console.WriteLine(a);
var list = new List<Dog>();
list.Add(new Dog(""rex""));
var d = new Dictionary<Dog, int>();
d[new Dog(""rex"")] = 1;
Console.WriteLine(list.Contains((Dog)a) + "" "" + d[(Dog)a] + "" "" + Consts.All);
var g = new Grid();
g[1] = 5; g[1, 2] = 7;
int r = 1, z = 4;
g.Fill(ref r, out int o, in z);
Console.WriteLine(g[1] + g[1, 2] + "" "" + r + o + "" "" + g.F(1) + g.F(""s"") + g.F(1, 2, 3) + g.Opt() + g.Opt(2));
Console.WriteLine(new Grid.Cell().Size + "" "" + g.Total);
namespace Zoo
{
    public interface IPet { int Legs { get; } string Play(); }
    public static class Counter { public static int Count; static Counter() { Count = 10; } }
    public class Consts { public const int A = 2; public const int All = A * 3 + A; }
    public abstract class Animal : IPet
    {
        public string Name { get; private set; } = ""?"";
        protected Animal(string name) { Name = name; Counter.Count++; }
        public abstract string Speak();
        public virtual int Legs { get { return 4; } }
        public string Play() => ""plays"";
        public override string ToString() => ""Animal "" + Name;
    }
    public sealed class Dog : Animal, IPet
    {
        public Dog(string name) : this(name, 4) { }
        public Dog(string name, int legs) : base(name) { }
        public override string Speak() => ""woof"";
        public override int Legs => base.Legs - 1;
        string IPet.Play() => ""fetches"";
        public override bool Equals(object o) => o is Dog d && d.Name == Name;
        public override int GetHashCode() => Name.Length;
    }
    public partial class Grid
    {
        private readonly int[] _a;
        private static int _made = 0;
        public Grid() { _a = new int[4]; _made++; }
        public int this[int i] { get => _a[i]; set => _a[i] = value; }
        public int this[int i, int j] { get { return _a[i] * j; } set { _a[i] += value; } }
        public class Cell { public int Size = 3; }
    }
    public partial class Grid
    {
        public int Total => _a[1] + _made;
        public void Fill(ref int x, out int y, in int z) { x = 2; y = z + 1; }
        public string F(int x) => ""i""; public string F(string x) => ""s"";
        public string F(params int[] x) => ""p"" + x.Length;
        public string Opt(int x = 9) => ""o"" + x;
    }
}
");
      // Counter's static constructor sets 10 and each Dog constructor adds one, so 11 after the
      // first Dog. Legs is 4 - 1 = 3. IPet.Play gives "fetches" for both calls. Equals compares
      // names, so Contains and the dictionary lookup succeed, and All = 2 * 3 + 2 = 8. g[1, 2] = 7
      // adds 7 to _a[1], making 12, so g[1] + g[1, 2] = 12 + 24 = 36. Fill sets r = 2 and o = 4 +
      // 1 = 5. Total = 12 + one Grid made = 13.
      Assert.Equal("Animal rex woof 3 11\n3 fetches fetches\nAnimal rex\nTrue 1 8\n36 25 isp3o9o2\n3 13\n", output);
    }

    /// <summary>
    /// Each case pairs a script with its exact output. The fifth shows that == and != on a class
    /// with no operator compare references without calling the Equals override, so no "E" is
    /// printed.
    /// </summary>
    [Theory]
    [InlineData("System.Console.Write(O.N.V + new O.N().W + new D().M());\nclass O { public class N { public const int V = 1; public int W = 2; } }\n" +
      "class D : O { N n = new N(); public int M() => n.W; }", "5")]
    [InlineData("I i = new D(); System.Console.Write(i.M() + ((I)new D()).M() + i.P);\ninterface I { int M(); int P { get; } }\n" +
      "class B : I { public int M() => 1; public virtual int P => 1; }\nclass D : B { public override int P => 5; }", "7")]
    [InlineData("System.Console.Write(new P(\"x\").S);\npartial class P { }\nclass B { public string S; protected B(string s) { S = s; } }\n" +
      "partial class P : B { public P(string s) : base(s) { } }\npartial class P { }", "x")]
    [InlineData("System.Console.Write(C.F(1) + C.F(1, 2, 3));\n" +
      "class C { public static string F(int a, int b = 7, params int[] r) => a + \" \" + b + \" \" + r.Length + \";\"; }", "1 7 0;1 2 1;")]
    [InlineData("var k = new K(); System.Console.Write((k != null) + \" \" + (k == null));\n" +
      "class K { public override bool Equals(object o) { System.Console.Write(\"E\"); return true; } }", "True False")]
    [InlineData("foreach (var x in new C().All()) System.Console.Write(x.V);\nclass C { public int V = 1; public System.Collections.Generic.IEnumerable<C> All() " +
      "{ var l = new System.Collections.Generic.List<C>(); l.Add(this); l.Add(this); return l; } }", "11")]
    public void NamesBindAndDispatchAsInCSharp(string source, string expected)
    {
      Assert.Equal(expected, ScriptRunner.Run(source));
    }

    [Fact]
    public void UnimplementedAndBadOverridesGiveErrors()
    {
      // B leaves both abstract members F and Q unimplemented and C leaves I.M unimplemented. D
      // changes V's return type and overrides Z, which does not exist. Q is implemented there, so
      // it gives no error.
      Assert.Equal(new[]
      {
        "test.cs(3,7): error cs120: The type does not implement the inherited abstract members: F, Q",
        "test.cs(4,7): error cs119: The type does not implement interface member 'I.M'",
        "test.cs(5,67): error cs121: 'V': return type must match the overridden member",
        "test.cs(5,99): error cs139: 'Z': no suitable member found to override"
      }, ScriptRunner.Errors(@"interface I { void M(); }
abstract class A { public abstract void F(); public abstract int Q { get; } public virtual int V() => 1; }
class B : A { }
class C : I { }
class D : A { public override void F() { } public override string V() => """"; public override void Z() { } public override int Q => 1; }"));
    }

    [Fact]
    public void PrivateMembersOfBaseClassAreNotFoundInDerivedClass()
    {
      // Only p is reported, because protected q stays visible in B.
      Assert.Equal(new[] { "test.cs(2,26): error cs69: The name 'p' does not exist in the current context" },
        ScriptRunner.Errors("class A { private int p; protected int q; }\nclass B : A { int M() => p + q; }"));
    }
  }
}

/*
 * Runs scripts built from script-declared structs, enums, delegates, events, operators,
 * conversions and extension methods. Their output must match C# semantics: copy-on-assign for
 * structs, the underlying types of enums, and delegates that become null when the last handler is
 * removed.
 */
using Xunit;

namespace FastScript.Tests
{
  public class TypeKindTests
  {
    [Fact]
    public void StructsEnumsDelegatesEventsOperatorsAndExtensionsRun()
    {
      var output = ScriptRunner.Run(@"using System;
var p = new P(1, 2);
var q = p;
q.X = 9;
Bump(p);
Console.WriteLine(p.X + "" "" + q.X + "" "" + (p + q).Sum());
Perm f = Perm.Read | Perm.Write;
Console.WriteLine((int)f + "" "" + ((f & Perm.Write) != 0) + "" "" + (int)(Perm.Write + 2));
var b = new Button();
Act a = Hi;
b.Clicked += a;
b.Clicked += new Counter().Log;
b.Raise(""x"");
b.Clicked -= a;
b.Raise(""y"");
int n = new Money(5);
Console.WriteLine(n + "" "" + ((Money)7).Amount + "" "" + ""ab"".Twice());
static void Bump(P v) { v.X = 100; }
static void Hi(string s) { Console.WriteLine(""hi "" + s); }
delegate void Act(string s);
enum Perm { None, Read = 1, Write = 2, Exec = 4 }
struct P
{
  public int X, Y;
  public P(int x, int y) { X = x; Y = y; }
  public int Sum() => X + Y;
  public static P operator +(P l, P r) => new P(l.X + r.X, l.Y + r.Y);
}
class Money
{
  public int Amount;
  public Money(int a) { Amount = a; }
  public static implicit operator int(Money m) => m.Amount;
  public static explicit operator Money(int a) => new Money(a);
}
class Counter { public void Log(string s) { Console.WriteLine(""log "" + s); } }
class Button
{
  public event Act Clicked;
  public void Raise(string s) { if (Clicked != null) Clicked(s); }
}
static class Ext { public static string Twice(this string s) => s + s; }");
      // Traced: Bump changes a copy, so p.X stays 1 and (1,2)+(9,2) sums to 14. Read|Write is 3.
      // After a is removed, only the Counter handler logs y.
      Assert.Equal("1 9 14\n3 True 4\nhi x\nlog x\nlog y\n5 7 abab\n", output);
    }

    [Fact]
    public void StructDefaultsAndNestedCopies()
    {
      var output = ScriptRunner.Run(@"using System;
var s = new S();
var h = new H();
h.F.A = 3;
h.Get().Inc();
h.P.Inc();
var w = new W();
w.Inner.A = 1;
var w2 = w;
w2.Inner.A = 2;
var a = new S[2];
a[1].A = 5;
Console.WriteLine(s.A + "" "" + h.F.A + h.P.A + "" "" + w.Inner.A + "" "" + w2.Inner.A + "" "" + a[1].A);
struct S { public int A; public S(int a) : this() { A = a; } public void Inc() { A++; } }
struct W { public S Inner; }
class H { public S F; public S Get() { return F; } public S P { get; set; } }");
      // h.F.A is set in place (3), but Get() and the property P return copies, so P.A stays 0 and
      // prints "30". w2 and w hold separate Inner copies, while a[1].A writes into the array
      // element.
      Assert.Equal("0 30 1 2 5\n", output);
    }

    [Fact]
    public void RemovingTheLastHandlerLeavesNull()
    {
      var output = ScriptRunner.Run(@"using System;
var b = new B();
b.E += Hi;
b.E -= Hi;
Act d = Hi;
d -= Hi;
Console.WriteLine(b.IsNull() + "" "" + (d == null));
static void Hi() { }
delegate void Act();
class B { public event Act E; public bool IsNull() => E == null; }");
      // Removing the only handler leaves null in both the event field and the delegate variable.
      Assert.Equal("True True\n", output);
    }

    [Fact]
    public void ExtensionsAndLocalsMayBeNamedLikeImportedTypes()
    {
      var output = ScriptRunner.Run(@"using System;
int Math = 2;
Console.WriteLine(new Sq(3).Double() + Math);
class Sq { public int S; public Sq(int s) { S = s; } }
static class E { public static int Double(this Sq q) => q.S * 2; }");
      // The local Math hides System.Math, and the extension on Sq gives 3*2; the total is 8.
      Assert.Equal("8\n", output);
    }

    [Fact]
    public void EnumValuesKeepTheUnderlyingType()
    {
      var output = ScriptRunner.Run(@"using System;
Small s = Small.Y + 1;
Small t = ~Small.X;
Small u = Small.X | Small.Y;
Console.WriteLine(Name(s) + Name(u) + Name(F()) + Name(G()) + (byte)t + (uint)Big.B + Print(Big.B));
static string Name(Small v)
{
  switch (v)
  {
    case 0: return ""0"";
    case Small.X: return ""x"";
    case Small.Y: return ""y"";
    case Small.Z: return ""z"";
  }
  return ""?"";
}
static Small F(Small v = Small.Y) => v;
static Small G(Small v = 0) => v;
static string Print(object o) => "" o"";
enum Small : byte { X = 1, Y, Z }
enum Big : uint { A, B }");
      // X=1, Y=2, Z=3. Y+1 and X|Y are both 3, printing z. The default F() is Y and G() is 0. ~X
      // stays in byte as 254, and (uint)Big.B is 1.
      Assert.Equal("zzy02541 o\n", output);
    }
  }
}

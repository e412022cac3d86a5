/*
 * Runs scripts that exercise statements and compare the exact output: loops with break and
 * continue, local functions, switch fall-through labels, finally blocks and rethrow, and using
 * blocks that dispose script and .NET objects.
 */
using Xunit;

namespace FastScript.Tests
{
  public class StatementTests
  {
    [Fact]
    public void StatementsAndControlFlowRunAsInCSharp()
    {
      var output = ScriptRunner.Run(@"using System;
using System.Collections.Generic;
const int N = 3;
int a = 0, b;
int Fact(int n) => n <= 1 ? 1 : n * Fact(n - 1);
int AddA(int n) { return n + a; }
for (int i = 0, j = 9; i < N; i++, j--)
{
    if (i == 1) continue;
    else if (j < 0) break;
    else a += j;
}
b = a;
do { b--; } while (b > 12);
var list = new List<string>();
list.Add(""x""); list.Add(""y"");
foreach (var s in list)
    foreach (char c in s + ""!"")
    {
        if (c == '!') break;
        Console.Write(c);
    }
Console.WriteLine("" "" + a + "" "" + b + "" "" + Fact(4) + "" "" + AddA(1) + "" "" + Kind(1) + Kind(2) + Kind(7) + "" "" + Find(new int[] { 4, 5 }, 5));
try { Fails(); }
catch (ArgumentException) { Console.WriteLine(""wrong catch""); }
catch (InvalidOperationException e) { Console.WriteLine(""caller got "" + e.Message); }
try { try { throw new Exception(""r""); } catch { Console.Write(""catch ""); throw; } }
catch (Exception e) { Console.WriteLine(""rethrown "" + e.Message); }
static string Kind(int n)
{
    switch (n)
    {
        case 1:
        case 2: return ""s"";
        default: return ""b"";
    }
}
static int Find(int[] xs, int v)
{
    try { for (int i = 0; i < xs.Length; i++) if (xs[i] == v) return i; return -1; }
    finally { Console.Write(""fin ""); }
}
static void Fails()
{
    try { throw new InvalidOperationException(""boom""); }
    catch (ArgumentException) { Console.WriteLine(""wrong""); }
    finally { Console.Write(""finally ""); }
}");
      // Traced: a gets 9 (i=0) and 7 (i=2), making 16, and the do loop takes b down to 12. Find
      // writes "fin " while the arguments are evaluated, before WriteLine prints, which gives the
      // double space. Fails runs its finally before the caller's catch.
      Assert.Equal("xyfin  16 12 24 17 ssb 1\nfinally caller got boom\ncatch rethrown r\n", output);
    }

    [Fact]
    public void UsingDisposesInheritedOverriddenAndExplicitDispose()
    {
      // Breaking out of foreach disposes the enumerator as in C#. The FileShare.None open and the
      // delete then work on the same file.
      var output = ScriptRunner.Run(@"using System;
using System.IO;
var path = Path.GetTempFileName();
File.WriteAllText(path, ""a\nb"");
foreach (var line in File.ReadLines(path)) { Console.Write(line); break; }
using (var f = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
File.Delete(path);
try
{
    using (var d = new Derived())
    using (Base o = new Over(), e = new Expl())
        throw new Exception(""x"");
}
catch (Exception) { }
class Base : IDisposable { public virtual void Dispose() { Console.Write(""B""); } }
class Derived : Base { }
class Over : Base { public override void Dispose() { Console.Write(""O""); } }
class Expl : Base, IDisposable { void IDisposable.Dispose() { Console.Write(""E""); } }");
      // Disposal runs in reverse order: E through the explicit interface method, O through the
      // override, and B through the inherited Dispose. It runs even though the block throws.
      Assert.Equal("aEOB", output);
    }
  }
}

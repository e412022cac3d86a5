/*
 * Checks that scripts can use .NET library types: construct them, call methods, constructors and
 * indexers, keep enum types, read constants, build generics over script classes, subscribe to host
 * events and pass in arguments. Most tests compile and run a script through ScriptRunner.Run and
 * compare the exact printed text. Other tests compare the diagnostics from ScriptRunner.Errors.
 * The last theory builds the compile pipeline by hand so that assembly and namespace filters
 * decide which names resolve.
 */
using System;
using System.Linq;
using FastScript;
using FastScript.CSharp;
using FastScript.Runtime.Types;
using Xunit;

namespace FastScript.Tests
{
  /// <summary>A host type with events and an in parameter, used by the scripts below.</summary>
  public class InteropHost
  {
    public event EventHandler Changed;
    public static event EventHandler Ticked;
    public int Value;
    /// <summary>
    /// Raises the instance event with this host as sender, then the static event with a null
    /// sender, which the script prints as "tick True". The ?. calls make a raise with no
    /// subscribers do nothing, so the script's second Raise, after both handlers are removed,
    /// prints nothing.
    /// </summary>
    public void Raise() { Changed?.Invoke(this, EventArgs.Empty); Ticked?.Invoke(null, EventArgs.Empty); }
    /// <summary>
    /// The script calls this both without and with the in modifier: Twice(4) gives 8 each time, so
    /// it prints 16.
    /// </summary>
    public static int Twice(in int x) => x * 2;
  }

  public class DotNetInteropTests
  {
    [Fact]
    public void ScriptsUseDotNetTypes()
    {
      var output = ScriptRunner.Run(@"using System;
using System.Text;
using System.Collections.Generic;
var sb = new StringBuilder();
sb.Append(""Hello World"".Substring(6).ToUpper()).Append(Math.Max(3, 7));
Console.WriteLine(sb + "" "" + string.Format(""{0}-{1}-{2}"", 1, ""b"", 2.5));
var d = new DateTime(2020, 1, 31) + TimeSpan.FromDays(2);
Console.WriteLine(d.Month + "" "" + (d - new DateTime(2020, 1, 1)).TotalDays);
var counts = new Dictionary<string, int>();
counts[""a""] = 1;
counts.Add(""b"", 2);
foreach (var kv in counts) Console.Write(kv.Key + kv.Value);
Console.WriteLine(counts.ContainsKey(""b"") + "" "" + counts.TryGetValue(""b"", out var v) + v);
int[] a = new int[] { 3, 1, 2 };
Array.Sort(a);
int[,] g = new int[2, 3];
g[1, 2] = 5;
int[][] j = new int[][] { a, new int[2] };
int[][,] k = new int[2][,];
k[1] = g;
Console.WriteLine(string.Join("","", a) + "" "" + g.Length + g[1, 2] + "" "" + j[0][2] + j[1].Length + k.Length + k[1][1, 2]);
Console.WriteLine(int.TryParse(""42"", out var n) + "" "" + n + "" "" + string.Equals(""a"", ""A"", StringComparison.OrdinalIgnoreCase));");
      // Traced: "World".ToUpper() plus Math.Max gives WORLD7. Jan 31 plus 2 days is Feb 2, 32 days
      // after Jan 1. v is read after TryGetValue, left to right, so it prints 2. The sorted array
      // prints 1,2,3, then g.Length 6 and g[1,2] 5. Then j[0][2] 3, j[1].Length 2, k.Length 2 and
      // k[1][1,2] 5.
      Assert.Equal("WORLD7 1-b-2.5\n2 32\na1b2True True2\n1,2,3 65 3225\nTrue 42 True\n", output);
    }

    [Fact]
    public void ExceptionsOfDotNetMembersAreCaughtByType()
    {
      var output = ScriptRunner.Run(@"using System;
try { int.Parse(""x""); } catch (FormatException) { Console.WriteLine(""method""); }
try { new DateTime(2020, 13, 1); } catch (ArgumentOutOfRangeException) { Console.WriteLine(""ctor""); }
try { Console.WriteLine(new System.Collections.Generic.List<int>()[1]); } catch (ArgumentOutOfRangeException) { Console.WriteLine(""indexer""); }");
      // Month 13 throws from a constructor, and index 1 of an empty list throws from an indexer.
      // Each is caught by its .NET exception type.
      Assert.Equal("method\nctor\nindexer\n", output);
    }

    [Fact]
    public void DotNetEnumValuesKeepTheirType()
    {
      var output = ScriptRunner.Run(@"using System;
DayOfWeek w = 0;
Console.WriteLine(w + "" "" + (w + 1) + "" "" + (DayOfWeek)3);
Console.WriteLine(Environment.SpecialFolder.Desktop);
w++;
object o = w;
Console.WriteLine(o + "" "" + w.ToString() + "" "" + typeof(DayOfWeek).Name);
switch (new DateTime(2021, 1, 1).DayOfWeek) { case DayOfWeek.Friday: Console.WriteLine(""fri""); break; }");
      // Enum arithmetic keeps the enum type: 0 prints Sunday, w + 1 prints Monday and 3 prints
      // Wednesday. Boxing w into object still prints the name.
      Assert.Equal("Sunday Monday Wednesday\nDesktop\nMonday Monday DayOfWeek\nfri\n", output);
    }

    [Fact]
    public void DotNetConstFieldsAreConstantsAndReadonly()
    {
      // Math.PI * 2 folds into a const double (about 6.28, so Tau > 6 is True), and int.MaxValue
      // is accepted as a case label.
      Assert.Equal("True max\n", ScriptRunner.Run(@"const double Tau = System.Math.PI * 2;
switch (int.MaxValue) { case int.MaxValue: System.Console.WriteLine((Tau > 6) + "" max""); break; }"));
      // Assigning to a .NET const field gives exactly one diagnostic, code cs85.
      Assert.Contains("error cs85:", Assert.Single(ScriptRunner.Errors("System.Math.PI = 3;")));
    }

    [Fact]
    public void GenericTypesOfScriptTypesAndGenericExtensionMethods()
    {
      var output = ScriptRunner.Run(@"using System.Linq;
using System.Collections.Generic;
var map = new Dictionary<int, List<P>>();
map[1] = new List<P>();
map[1].Add(new P());
System.Console.WriteLine(map[1][0].X + map.Keys.First());
class P { public int X = 4; }");
      // map[1][0].X is 4 and map.Keys.First() is 1, giving 5. This needs a generic extension
      // method over a generic type argument that is a script class.
      Assert.Equal("5\n", output);
      // An outer class's instance field is not in scope through an instance of its nested class,
      // so the name X fails to resolve.
      Assert.Contains("error cs69: The name 'X' does", Assert.Single(ScriptRunner.Errors("var i = new O.I(); var x = i.X;\nclass O { public int X; public class I { } }")));
      // The conversion message shows the generic type by its short name with the script type
      // argument.
      Assert.EndsWith("type 'int' to 'List<P>'", Assert.Single(ScriptRunner.Errors("System.Collections.Generic.List<P> l = 5;\nclass P { }")));
      // with System, MemoryExtensions.Contains(this Span<T>) fit an array only by a user-defined conversion
      Assert.Equal("True False 3 8\n", ScriptRunner.Run(@"using System;
using System.Linq;
int[] a = new int[] { 4, 2, 8 };
string[] w = new string[] { ""x"", ""y"" };
Console.WriteLine(a.Contains(8) + "" "" + w.Contains(""z"") + "" "" + a.Count() + "" "" + a.Max());"));
    }

    [Fact]
    public void HostEventsAndInParameters()
    {
      // The second argument passes the test assembly to Compile so the script can name
      // InteropHost. Script local functions serve as the event handlers.
      var output = ScriptRunner.Run(@"using System;
using FastScript.Tests;
var h = new InteropHost();
h.Changed += OnChanged;
InteropHost.Ticked += OnTicked;
h.Value = 3;
h.Raise();
h.Changed -= OnChanged;
InteropHost.Ticked -= OnTicked;
h.Raise();
int y = 4;
Console.WriteLine(InteropHost.Twice(y) + InteropHost.Twice(in y));
void OnChanged(object sender, EventArgs e) { Console.WriteLine(""changed "" + ((InteropHost)sender).Value); }
void OnTicked(object sender, EventArgs e) { Console.WriteLine(""tick "" + (sender == null)); }", "FastScript.Tests");
      Assert.Equal("changed 3\ntick True\n16\n", output);
    }

    /// <summary>
    /// Rows: no filter, so SortedSet resolves. InteropHost fails at its first segment, because the
    /// included assemblies do not supply it. Excluding the System.Collections assembly leaves the
    /// namespace resolvable but not SortedSet. Excluding the System.Text namespace makes Text
    /// unknown under System.
    /// </summary>
    [Theory]
    [InlineData(null, null, "System.Collections.Generic.SortedSet<int>", null)]
    [InlineData(null, null, "FastScript.Tests.InteropHost", "FastScript")]
    [InlineData("System.Collections", null, "System.Collections.Generic.SortedSet<int>", "SortedSet")]
    [InlineData(null, "System.Text", "System.Text.StringBuilder", "Text")]
    public void IncludeAndExcludeListsHideTypes(string excludeAssembly, string excludeNamespace, string type, string missing)
    {
      var languageProvider = new CSharpLanguageProvider();
      var typeSystem = new TypeSystem(languageProvider);
      // Types are loaded into the type system before the interpreter binds the unit, so the
      // include and exclude lists decide which names exist.
      new ReflectionTypeProvider(typeSystem)
      {
        IncludeAssemblies = RunScript.Program.BaseLibrary,
        ExcludeAssemblies = excludeAssembly == null ? null : new[] { excludeAssembly },
        ExcludeNamespaces = excludeNamespace == null ? null : new[] { excludeNamespace }
      }.LoadTypes();
      // A declaration initialised to null gives a type-only lookup, so any error comes from
      // resolving the type name.
      var unit = new CompilationUnit(type + " x = null;", "test.cs");
      // Parsing must succeed here, so the errors checked below come only from name binding.
      Assert.True(new FastScript.Parser.Parser(languageProvider).Parse(unit));
      new CSharpInterpreter(languageProvider).Parse(new[] { unit }, typeSystem);
      // Splitting on ": error " drops the "test.cs(line,col)" prefix and keeps "code: message".
      var errors = languageProvider.Diagnostic.Errors.Select(e => e.ToString().Split(": error ")[1]);
      // A null missing value expects no diagnostics at all.
      Assert.Equal(missing == null ? new string[0] : new[] { "cs69: The name '" + missing + "' does not exist in the current context" }, errors);
    }
  }
}

/*
 * Extension helpers for type descriptions. They cover runtime instance tests, the base-chain and
 * interface checks that TypeInfo.IsAssignableFrom relies on, the table of C# keywords with
 * C#-style naming, and tests for user-defined conversions through OpBinder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FastScript.Runtime.Utils;

namespace FastScript.Runtime.Types
{
  public static class TypeMixins
  {
    /// <summary>
    /// A DataContext value is judged by the TypeInfo that owns it; an owner that is not a TypeInfo
    /// gives null, which the base IsAssignableFrom rejects. Any other value never matches a
    /// ScriptTypeInfo and is otherwise checked against the system type.
    /// </summary>
    public static bool IsInstanceOfType(this TypeInfo type, object value)
    {
      if (value == null)
        return false;

      if (value is DataContext dataContext)
        return type.IsAssignableFrom(dataContext.Owner as TypeInfo);

      if (type is ScriptTypeInfo)
        return false;

      return type.UnderlyingSystemType.IsInstanceOfType(value);
    }

    /// <summary>
    /// Strict: a type is never its own subclass. Otherwise it walks the BaseType chain; for C : B :
    /// A, C.IsSubclassOf(A) is true and A.IsSubclassOf(C) is false.
    /// </summary>
    public static bool IsSubclassOf(this TypeInfo type, TypeInfo other)
    {
      if (type == other)
        return false;

      while (type != null)
      {
        if (type == other)
          return true;
        type = type.BaseType;
      }

      return false;
    }

    /// <summary>
    /// Searches all interfaces, inherited ones included, for either the same instance or the same
    /// generic definition where each target argument is assignable from the implemented one. For
    /// example, IEnumerable&lt;object&gt; accepts IEnumerable&lt;string&gt;. If none matches, the
    /// search repeats on the base type.
    /// </summary>
    public static bool ImplementsInterface(this TypeInfo type, TypeInfo iface)
    {
      foreach (var intf in type.GetAllInterfaces())
      {
        if (intf == iface)
          return true;

        if (intf.IsGenericType && iface.IsGenericType
          && intf.GetGenericTypeDefinition() == iface.GetGenericTypeDefinition())
        {
          var intfArgs = intf.GetGenericArguments();
          var ifaceArgs = iface.GetGenericArguments();

          var match = true;
          for (var i = 0; i < intfArgs.Length; i++)
          {
            if (ifaceArgs[i].IsAssignableFrom(intfArgs[i]))
              continue;

            match = false;
            break;
          }

          if (match)
            return true;
        }
      }

      return type.BaseType != null && type.BaseType.ImplementsInterface(iface);
    }

    /// <summary>
    /// Depth-first: each interface is yielded before the ones it inherits, and an interface reached
    /// along two paths is yielded twice.
    /// </summary>
    public static IEnumerable<TypeInfo> GetAllInterfaces(this TypeInfo type)
    {
      foreach (var intf in type.GetInterfaces())
      {
        yield return intf;

        foreach (var x in intf.GetAllInterfaces())
          yield return x;
      }
    }

    /// <summary>
    /// Maps C# keywords to system types. GetName searches the same table in reverse to print
    /// keywords.
    /// </summary>
    private static readonly Dictionary<string, Type> PredefinedTypes = new Dictionary<string, Type>
    {
      { "bool", typeof(bool) }, { "byte", typeof(byte) }, { "sbyte", typeof(sbyte) }, { "char", typeof(char) },
      { "short", typeof(short) }, { "ushort", typeof(ushort) }, { "int", typeof(int) }, { "uint", typeof(uint) },
      { "long", typeof(long) }, { "ulong", typeof(ulong) }, { "float", typeof(float) }, { "double", typeof(double) },
      { "decimal", typeof(decimal) }, { "object", typeof(object) }, { "string", typeof(string) }, { "void", typeof(void) }
    };

    /// <summary>Gets the .NET type of a C# predefined type keyword (int, string, ...), or null.</summary>
    public static Type GetPredefinedType(string keyword)
    {
      return PredefinedTypes.TryGetValue(keyword, out var type) ? type : null;
    }

    /// <summary>Gets the type's name as C# writes it (int, List&lt;string&gt;, int[], int?).</summary>
    public static string GetName(this TypeInfo type)
    {
      if (type.IsNullable)
        return type.GetNullableUnderlyingType().GetName() + "?";

      // The brackets hold one comma fewer than the rank, so a rank-2 array of int prints as
      // int[,].
      if (type.IsArray)
        return type.GetElementType().GetName() + "[" + new string(',', type.GetArrayRank() - 1) + "]";

      // The system type and the Name must both agree, so only a type whose Name equals the system
      // name (such as Int32) prints as its keyword.
      var keyword = PredefinedTypes.FirstOrDefault(x => x.Value == type.UnderlyingSystemType && x.Value.Name == type.Name).Key;
      if (keyword != null)
        return keyword;

      var name = type.Name;
      if (type.IsGenericType)
      {
        // The name comes from the generic definition with its backtick suffix cut off, and the
        // arguments are named recursively; a List`1 over int gives List<int>.
        name = type.GetGenericTypeDefinition().Name;
        var index = name.IndexOf('`');
        if (index >= 0)
          name = name.Substring(0, index);
        name += "<" + string.Join(", ", type.GetGenericArguments().Select(x => x.GetName())) + ">";
      }

      return name;
    }

    /// <summary>Determines whether a user-defined implicit conversion converts the type to the target.</summary>
    public static bool HasImplicitConversion(this TypeInfo type, TypeInfo target)
    {
      return OpBinder.GetImplicitConversionMethod(type, target) != null;
    }

    /// <summary>Determines whether a user-defined conversion converts the type to the target explicitly.</summary>
    public static bool HasExplicitConversion(this TypeInfo type, TypeInfo target)
    {
      // An implicit conversion also counts as explicit, so the explicit lookup runs only when no
      // implicit one exists.
      return type.HasImplicitConversion(target) || OpBinder.GetExplicitConversionMethod(type, target) != null;
    }
  }
}

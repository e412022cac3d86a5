using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FastScript.Runtime.Types;

/// <summary>
/// Fills the TypeSystem from assemblies loaded in the current AppDomain and maps CLR types to
/// script types, caching each result.
/// </summary>
public class ReflectionTypeProvider : ITypeProvider
{
  private readonly Dictionary<string, Namespace> _namespaceCache;
  private readonly Dictionary<Type, TypeInfo> _typeCache;
  private readonly Namespace _specialTypes;

  public TypeSystem TypeSystem { get; }

  /// <summary>
  /// Only the assemblies in this list will be searched for types. The extensions are optional.
  /// </summary>
  /// <remarks>The names will be normalized automatically: if the name does not end with .dll it will be concatenated</remarks>
  public string[] IncludeAssemblies { get; set; }

  /// <summary>
  /// Assemblies in this list will not be loaded.
  /// </summary>
  /// <remarks>The names will be normalized automatically: if the name does not end with .dll it will be concatenated</remarks>
  public string[] ExcludeAssemblies { get; set; }

  /// <summary>
  /// Namespaces in this list will not be loaded.
  /// </summary>
  /// <remarks>The names cannot be normalized automatically, so it's important to write them correctly</remarks>
  public string[] ExcludeNamespaces { get; set; }
 
  private bool IsNamespaceExcluded(string name)
  {
    if (ExcludeNamespaces == null || string.IsNullOrEmpty(name))
    {
      return false;
    }

    foreach (var e in ExcludeNamespaces)
    {
      // Matches the namespace and its children: excluding "System.IO" also excludes
      // "System.IO.Compression" but not "System.IOX".
      if (name == e || name.StartsWith(e + "."))
      {
        return true;
      }
    }

    return false;
  }

  private string NormalizeAssemblyName(string name)
  {
    // Names are lowered so matching ignores case: "Foo" and "foo.DLL" both become "foo.dll".
    name = name.ToLower();

    if (!name.EndsWith(".dll"))
    {
      name += ".dll";
    }

    return name;
  }

  private string[] NormalizeAssemblyNames(string[] assemblies)
  {
    // A null or empty list yields null, which LoadTypes treats as no filter.
    if (assemblies == null || assemblies.Length == 0)
    {
      return null;
    }

    var r = new string[assemblies.Length];

    for (var i = 0; i < assemblies.Length; i++)
    {
      r[i] = NormalizeAssemblyName(assemblies[i]);
    }

    return r;
  }

  private Namespace FindNamespace(string complexName)
  {
    if (_namespaceCache.TryGetValue(complexName, out var r))
    {
      return r;
    }

    r = TypeSystem.FindComplexNamespace(complexName, searchInParent: false, createIfNotFound: true);
    _namespaceCache.Add(complexName, r);

    return r;
  }

  private void AddType(Type type)
  {
    // IsPublic is false for nested types, so only top-level public types are added here; nested
    // ones come from ReflectionTypeInfo.InitItems.
    if (!type.IsPublic)
    {
      // We want public types only
      return;
    }

    if (IsNamespaceExcluded(type.Namespace))
    {
      return;
    }

    var ns = FindNamespace(type.Namespace ?? "");

    if (type.IsEnum)
    {
      new ReflectionEnumInfo(ns, type);
      return;
    }

    if (typeof(Delegate).IsAssignableFrom(type))
    {
      new ReflectionDelegateInfo(ns, type);
      return;
    }

    new ReflectionTypeInfo(ns, type);
  }

  private void Clear()
  {
    _namespaceCache.Clear();
    _typeCache.Clear();
    _specialTypes.Clear();
  }
  
  public void LoadTypes()
  {
    // Caches are cleared along with the TypeSystem so no lookup from a previous load survives.
    Clear();
    TypeSystem.Clear();

    var include = NormalizeAssemblyNames(IncludeAssemblies);
    var exclude = NormalizeAssemblyNames(ExcludeAssemblies);

    foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
    {
      // Assembly simple names carry no extension, so normalizing appends ".dll" to match the
      // filter lists.
      var an = NormalizeAssemblyName(assembly.GetName().Name);

      if (include != null && !include.Contains(an))
      {
        continue;
      }

      // An assembly on both lists is skipped.
      if (exclude != null && exclude.Contains(an))
      {
        continue;
      }

      try
      {
        foreach (var type in assembly.GetTypes())
        {
          AddType(type);
        }
      }
      catch
      {
        // we don't care
      }
    }
  }

  public TypeInfo GetType(Type type)
  {
    if (type == null)
    {
      return null;
    }

    if (_typeCache.TryGetValue(type, out var r))
    {
      return r;
    }

    // Arrays, generic parameters and constructed generics are not registered in namespaces, so
    // they get a wrapper under a private namespace instead of a name lookup.
    if (type.IsArray || type.IsGenericParameter || (type.IsGenericType && !type.IsGenericTypeDefinition))
    {
      r = new ReflectionTypeInfo(_specialTypes, type);
    }
    else if (type.FullName != null)
    {
      // Nested type names use '+', so "A.B+C" splits into A, B, C.
      r = TypeSystem.Find(type.FullName.Split(['.', '+'])) as TypeInfo;
    }

    // Misses are cached as Missing too, so a failed lookup is not repeated until the next
    // LoadTypes.
    r ??= TypeInfo.Missing;
    _typeCache[type] = r;

    return r;
  }

  public ReflectionTypeProvider(TypeSystem typeSystem)
  {
    TypeSystem = typeSystem;
    typeSystem.TypeProvider = this;

    _namespaceCache = new Dictionary<string, Namespace>();
    _typeCache = new Dictionary<Type, TypeInfo>();
    _specialTypes = new Namespace(typeSystem, "");
  }
}

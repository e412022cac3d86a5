/*
 * Root namespace of a type system, created with no parent and an empty name. It holds the
 * script-declared types in Types and separately registered types in Extensions. It also keeps the
 * language provider given at construction, a settable type provider, and a ScriptBaseClass built
 * on first use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace FastScript.Runtime.Types
{
  public class TypeSystem : Namespace
  {
    public class ScriptTypes : IEnumerable<TypeInfo>
    {
      private readonly List<TypeInfo> _types;

      public TypeInfo this[string name]
      {
        // Returns the first type with exactly that case-sensitive name, or null. Add does not keep
        // names unique.
        get { return _types.Where(x => x.Name == name).FirstOrDefault(); }
      }

      /// <summary>
      /// Null is rejected, and a type already in the list is ignored, so adding the same type twice
      /// has no effect.
      /// </summary>
      public void Add(TypeInfo type)
      {
        if (type == null)
          throw new ArgumentNullException("type");

        if (_types.Contains(type))
          return;

        _types.Add(type);
      }

      public IEnumerator<TypeInfo> GetEnumerator()
      {
        foreach (var type in _types)
          yield return type;
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
        return GetEnumerator();
      }

      internal ScriptTypes()
      {
        _types = new List<TypeInfo>();
      }
    }

    public class ExtensionTypes : IEnumerable<TypeInfo>
    {
      List<TypeInfo> _types;

      public IEnumerator<TypeInfo> GetEnumerator()
      {
        return _types.GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
        return GetEnumerator();
      }

      /// <summary>
      /// Unlike ScriptTypes.Add, this does not reject null; duplicates are still ignored.
      /// </summary>
      public void Add(TypeInfo type)
      {
        if (_types.Contains(type))
          return;

        _types.Add(type);
      }

      public ExtensionTypes()
      {
        _types = new List<TypeInfo>();
      }
    }

    ScriptBaseClass _baseClass;

    public TypeSystem.ScriptTypes Types { get; }

    public TypeSystem.ExtensionTypes Extensions { get; }

    public LanguageProviderBase LanguageProvider { get; }

    public ITypeProvider TypeProvider { get; set; }

    /// <summary>
    /// Created on first read with this type system as its argument, then reused.
    /// </summary>
    internal ScriptBaseClass ScriptBaseClass
    {
      get { return _baseClass ?? (_baseClass = new ScriptBaseClass(this)); }
    }

    public TypeSystem(LanguageProviderBase languageProvider) :
      base(null, "")
    {
      Types = new TypeSystem.ScriptTypes();
      this.Extensions = new TypeSystem.ExtensionTypes();
      LanguageProvider = languageProvider;
    }
  }
}

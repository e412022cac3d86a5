/*
 * Describes a type through a reflection-like API, and also serves as a name scope whose Items hold
 * the type's members. Every member lookup (GetMember, GetMethod, GetConstructor, GetProperty and
 * the rest) runs through GetMembersInternal. It scans this type's Items and then, unless
 * DeclaredOnly is set, each base type in turn. Single-result lookups throw AmbiguousMatchException
 * when more than one member survives, unless argument types are given, in which case MethodBinder
 * chooses. Name resolution through FindThisItems also reaches into interfaces and base types. Four
 * shared sentinel instances describe bad, missing, null and unknown types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FastScript.Runtime.Types
{
  public abstract class TypeInfo : MemberInfo, INameScope
  {
    /// <summary>
    /// Sentinel that reports System.Object as its system type and accepts assignment from every
    /// type. Its array and generic constructions return this same instance.
    /// </summary>
    public static readonly TypeInfo Bad = new BadType();
    /// <summary>
    /// Sentinel that throws NotImplementedException from each member it overrides, so any query on
    /// it fails at once.
    /// </summary>
    public static readonly TypeInfo Missing = new MissingType();
    /// <summary>
    /// Sentinel with no system type and an empty type code; nothing, not even itself, is assignable
    /// to it.
    /// </summary>
    public static readonly TypeInfo Null = new NullType();
    /// <summary>
    /// Sentinel with no system type and an empty type code that keeps the base IsAssignableFrom
    /// rules.
    /// </summary>
    public static readonly TypeInfo Unknown = new UnknownType();

    /// <summary>
    /// Cache for FullName, filled on the first read and never reset afterwards.
    /// </summary>
    private string _fullName;

    /// <summary>
    /// Default binding flags for member lookups: public members, both instance and static.
    /// </summary>
    private const BindingFlags DefaultLookup = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;
    /// <summary>
    /// Constructor lookups default to public instance members only, so static constructors are left
    /// out unless asked for.
    /// </summary>
    private const BindingFlags DefaultCtorLookup = BindingFlags.Instance | BindingFlags.Public;

    public abstract Type UnderlyingSystemType { get; }

    public abstract TypeInfo BaseType { get; }

    public abstract bool IsArray { get; }

    public abstract bool IsPrimitive { get; }

    public abstract bool IsSystemObject { get; }

    public abstract bool IsValueType { get; }

    public abstract bool IsInterface { get; }

    public abstract TypeCode TypeCode { get; }

    public abstract TypeInfo MakeArrayType(int rank);

    public abstract TypeInfo MakeGenericType(TypeInfo[] types);

    public abstract TypeInfo GetElementType();

    public abstract int GetArrayRank();

    public abstract bool IsGenericParameter { get; }

    public abstract bool IsGenericType { get; }

    public abstract bool ContainsGenericParameters { get; }

    public abstract TypeInfo GetGenericTypeDefinition();

    public abstract TypeInfo[] GetGenericArguments();

    public abstract TypeInfo[] GetInterfaces();

    public NameScopeItems Items { get; }

    /// <summary>
    /// For the null and unknown sentinels the system type is null, so IsVoid is false for them.
    /// </summary>
    public bool IsVoid { get { return UnderlyingSystemType == typeof(void); } }

    /// <summary>
    /// A type counts as nested only when its parent in the runtime object tree is itself a
    /// TypeInfo.
    /// </summary>
    public bool IsNested { get { return Parent is TypeInfo; } }

    public bool IsSealed { get { return (Modifiers & Types.Modifiers.Sealed) != 0; } }

    /// <summary>
    /// The base says not nullable and has no underlying type; nullable type descriptions override
    /// both members together.
    /// </summary>
    public virtual bool IsNullable { get { return false; } }

    public virtual TypeInfo GetNullableUnderlyingType()
    {
      return null;
    }

    /// <summary>
    /// For a nullable type this is the code of its underlying type, otherwise the type's own code.
    /// For example, int? gives TypeCode.Int32, assuming its underlying type reports Int32.
    /// </summary>
    public TypeCode NullableTypeCode
    {
      get { return IsNullable ? GetNullableUnderlyingType().TypeCode : TypeCode; }
    }

    /// <summary>
    /// Like NullableTypeCode, except that an EnumInfo gives the code of its underlying type.
    /// CaseStatement passes this value to ExplicitCast as the target code.
    /// </summary>
    public TypeCode NullableTypeCodeOrEnum
    {
      get { return this is EnumInfo ? ((EnumInfo)this).EnumUnderlyingType.TypeCode : NullableTypeCode; }
    }

    public override string FullName
    {
      get { return _fullName ?? (_fullName = GetFullName()); }
    }

    /// <summary>
    /// Starts from the inherited full name. For a generic type it cuts the name at the first
    /// backtick and appends the arguments' full names joined by commas with no space. For example,
    /// A.List`1 with one argument named System.Int32 becomes A.List&lt;System.Int32&gt;.
    /// </summary>
    private string GetFullName()
    {
      var name = base.FullName;

      if (IsGenericType)
      {
        var index = name.IndexOf("`");
        if (index >= 0)
          name = name.Substring(0, index);

        name = name + "<" + string.Join(",", GetGenericArguments().Select(x => x.FullName)) + ">";
      }

      return name;
    }

    public override string ToString()
    {
      return "Type " + FullName;
    }

    /// <summary>
    /// Yields this type's own matching items first. For an interface it then yields whatever each
    /// directly listed interface finds. Items from the base type are added only when BaseItems is
    /// requested.
    /// </summary>
    internal override IEnumerable<INamedItem> FindThisItems(string name, SearchFlags flags)
    {
      foreach (var item in base.FindThisItems(name, flags))
        yield return item;

      if (IsInterface)
      {
        foreach (var intf in GetInterfaces())
          foreach (var item in intf.FindItems(name, flags))
            yield return item;
      }

      if ((flags & SearchFlags.BaseItems) == 0)
        yield break;

      // Only ThisItems is cleared in the flags handed to the base type; BaseItems stays set.
      flags &= ~SearchFlags.ThisItems;
      if (BaseType != null)
      {
        foreach (var item in BaseType.FindItems(name, flags))
          yield return item;
      }
    }

    /// <summary>
    /// Rejects any search without the Type flag. Top-level types then always match, while nested
    /// types must also pass the access-modifier check.
    /// </summary>
    internal override bool Match(SearchFlags flags)
    {
      if ((flags & SearchFlags.Type) == 0)
        return false;

      return !IsNested || MatchAccessModifiers(flags);
    }

    /// <summary>
    /// The identity check comes first, so two distinct TypeInfo instances that both describe int[]
    /// are still not assignable, because their element types are value types. Arrays of equal rank
    /// are compatible when neither element type is a value type and the elements are assignable,
    /// e.g. object[] from string[]. Anything else falls through to the interface or subclass test.
    /// </summary>
    public virtual bool IsAssignableFrom(TypeInfo other)
    {
      if (other == null)
        return false;

      if (other == this)
        return true;

      if (IsArray && other.IsArray && GetArrayRank() == other.GetArrayRank())
      {
        var leftType = GetElementType();
        var rightType = other.GetElementType();

        return !(leftType.IsValueType || rightType.IsValueType) && leftType.IsAssignableFrom(rightType);
      }

      if (IsInterface)
        return other.ImplementsInterface(this);
      return other.IsSubclassOf(this);
    }

    /// <summary>
    /// Each type gets its own Items scope, and the Get* lookups scan it.
    /// </summary>
    public TypeInfo(RuntimeObject parent) :
      base(parent)
    {
      Items = new NameScopeItems(this);
    }

    /// <summary>
    /// Appends every item of this type's Items that is of type T, has the requested name (a null
    /// name means any name) and fits both the instance/static and public/non-public flags. An item
    /// that IsSame reports as equal to one already collected is skipped. Because derived types are
    /// scanned first, the derived member is the one kept.
    /// </summary>
    void GetMembersInternal<T>(List<T> members, string name, BindingFlags bindingAttr) where T : MemberInfo
    {
      var caseInsensitive = (bindingAttr & BindingFlags.IgnoreCase) != 0;
      var lookForInstances = (bindingAttr & BindingFlags.Instance) != 0;
      var lookForStatics = (bindingAttr & BindingFlags.Static) != 0;
      var wantPublic = (bindingAttr & BindingFlags.Public) != 0;
      var wantNonPublic = (bindingAttr & BindingFlags.NonPublic) != 0;

      foreach (var item in Items)
      {
        if (!(item is T t))
          continue;

        // Uses String.Compare with the current culture, ignoring case only when IgnoreCase is set.
        if (name != null && String.Compare(name, t.Name, caseInsensitive) != 0)
          continue;

        // Internal members count as public here, so the Public flag finds them and NonPublic does
        // not.
        var isPublic = t.AccessModifiers == Types.Modifiers.Public || t.AccessModifiers == Types.Modifiers.Internal;
        // Example: with Instance|Public, a static member fails the first test and a private
        // instance member fails the last.
        if (!lookForInstances && !t.IsStatic || !lookForStatics && t.IsStatic
          || !wantPublic && isPublic || !wantNonPublic && !isPublic)
          continue;

        if (members.Where(m => m.IsSame(t)).Any())
          continue;

        members.Add(t);
      }
    }

    /// <summary>
    /// Walks from this type up the BaseType chain, or stops after this type when DeclaredOnly is
    /// set. The result lists derived members before base members.
    /// </summary>
    public T[] GetMembersInternal<T>(string name, BindingFlags bindingAttr) where T : MemberInfo
    {
      var members = new List<T>();
      for (TypeInfo type = this; type != null; type = (bindingAttr & BindingFlags.DeclaredOnly) != 0 ? null : type.BaseType)
        type.GetMembersInternal(members, name, bindingAttr);

      return members.ToArray();
    }

    public MemberInfo[] GetMember(string name)
    {
      return GetMember(name, DefaultLookup);
    }

    public MemberInfo[] GetMember(string name, BindingFlags bindingAttr)
    {
      return GetMember(name, MemberTypes.All, bindingAttr);
    }

    /// <summary>
    /// Keeps a member when its kind's bit is set in type; e.g. Method|Field keeps methods and
    /// fields. A nested TypeInfo is kept under NestedType.
    /// </summary>
    public MemberInfo[] GetMember(string name, MemberTypes type, BindingFlags bindingAttr)
    {
      return GetMembersInternal<MemberInfo>(name, bindingAttr).Where(
        m => ((type & MemberTypes.Constructor) != 0 && m is ConstructorInfo) ||
          ((type & MemberTypes.Event) != 0 && m is EventInfo) ||
          ((type & MemberTypes.Field) != 0 && m is FieldInfo) ||
          ((type & MemberTypes.Method) != 0 && m is MethodInfo) ||
          ((type & MemberTypes.NestedType) != 0 && m is TypeInfo) ||
          ((type & MemberTypes.Property) != 0 && m is PropertyInfo)).ToArray();
    }

    public MemberInfo[] GetMembers()
    {
      return GetMembers(DefaultLookup);
    }

    public MemberInfo[] GetMembers(BindingFlags bindingAttr)
    {
      return GetMembersInternal<MemberInfo>(null, bindingAttr);
    }

    public MethodInfo GetMethod(string name)
    {
      return GetMethod(name, DefaultLookup);
    }

    public MethodInfo GetMethod(string name, BindingFlags bindingAttr)
    {
      return GetMethod(name, bindingAttr, (TypeInfo[])null);
    }

    public MethodInfo GetMethod(string name, Type[] types)
    {
      return GetMethod(name, DefaultLookup, types);
    }

    /// <summary>
    /// System types are converted with ToType before binding. A null array stays null, which means
    /// no binding by argument types.
    /// </summary>
    public MethodInfo GetMethod(string name, BindingFlags bindingAttr, Type[] types)
    {
      return GetMethod(name, bindingAttr, types?.Select(t => this.ToType(t)).ToArray());
    }

    /// <summary>
    /// With argument types, MethodBinder.BindToMember chooses the overload and the result is cast
    /// to MethodInfo, giving null when it is not one. Without types, no match gives null and two or
    /// more matches throw AmbiguousMatchException, so overloaded names need types.
    /// </summary>
    public MethodInfo GetMethod(string name, BindingFlags bindingAttr, TypeInfo[] types)
    {
      var members = GetMembersInternal<MethodInfo>(name, bindingAttr);

      if (types != null)
        return Utils.MethodBinder.BindToMember(members, null, types, null) as MethodInfo;

      if (members.Length > 1)
        throw new AmbiguousMatchException();

      if (members.Length == 0)
        return null;

      return members[0];
    }

    public MethodInfo[] GetMethods()
    {
      return GetMethods(DefaultLookup);
    }

    public MethodInfo[] GetMethods(BindingFlags bindingAttr)
    {
      return GetMembersInternal<MethodInfo>(null, bindingAttr);
    }

    public ConstructorInfo GetConstructor(Type[] types)
    {
      return GetConstructor(DefaultCtorLookup, types);
    }

    public ConstructorInfo GetConstructor(TypeInfo[] types)
    {
      return GetConstructor(DefaultCtorLookup, types);
    }

    public ConstructorInfo GetConstructor(BindingFlags bindingAttr, Type[] types)
    {
      return GetConstructor(bindingAttr, types?.Select(t => this.ToType(t)).ToArray());
    }

    public ConstructorInfo GetConstructor(BindingFlags bindingAttr, TypeInfo[] types)
    {
      // Constructors are found under the name .ctor, and DeclaredOnly is forced on, so
      // constructors of base types are never returned.
      var members = GetMembersInternal<ConstructorInfo>(".ctor", bindingAttr | BindingFlags.DeclaredOnly);

      if (types != null)
        return Utils.MethodBinder.BindToMember(members, null, types, null) as ConstructorInfo;

      if (members.Length > 1)
        throw new AmbiguousMatchException();

      if (members.Length == 0)
        return null;

      return members[0];
    }

    public ConstructorInfo[] GetConstructors()
    {
      return GetConstructors(DefaultCtorLookup);
    }

    public ConstructorInfo[] GetConstructors(BindingFlags bindingAttr)
    {
      // A null name with DeclaredOnly forced on returns every declared ConstructorInfo item that
      // fits the binding flags.
      return GetMembersInternal<ConstructorInfo>(null, bindingAttr | BindingFlags.DeclaredOnly);
    }

    public PropertyInfo GetProperty(string name)
    {
      return GetProperty(name, DefaultLookup);
    }

    public PropertyInfo GetProperty(string name, BindingFlags bindingAttr)
    {
      return GetProperty(name, bindingAttr, (TypeInfo[])null);
    }

    public PropertyInfo GetProperty(string name, Type[] types)
    {
      return GetProperty(name, DefaultLookup, types);
    }

    public PropertyInfo GetProperty(string name, BindingFlags bindingAttr, Type[] types)
    {
      return GetProperty(name, bindingAttr, types?.Select(t => this.ToType(t)).ToArray());
    }

    /// <summary>
    /// Follows the same selection rules as GetMethod; argument types let MethodBinder choose among
    /// same-named properties.
    /// </summary>
    public PropertyInfo GetProperty(string name, BindingFlags bindingAttr, TypeInfo[] types)
    {
      var members = GetMembersInternal<PropertyInfo>(name, bindingAttr);

      if (types != null)
        return Utils.MethodBinder.BindToMember(members, null, types, null) as PropertyInfo;

      if (members.Length > 1)
        throw new AmbiguousMatchException();

      if (members.Length == 0)
        return null;

      return members[0];
    }

    public PropertyInfo[] GetProperties()
    {
      return GetProperties(DefaultLookup);
    }

    public PropertyInfo[] GetProperties(BindingFlags bindingAttr)
    {
      return GetMembersInternal<PropertyInfo>(null, bindingAttr);
    }

    public FieldInfo GetField(string name)
    {
      return GetField(name, DefaultLookup);
    }

    /// <summary>
    /// Fields have no argument types to bind on, so more than one surviving match always throws
    /// AmbiguousMatchException.
    /// </summary>
    public FieldInfo GetField(string name, BindingFlags bindingAttr)
    {
      var members = GetMembersInternal<FieldInfo>(name, bindingAttr);

      if (members.Length > 1)
        throw new AmbiguousMatchException();

      if (members.Length == 0)
        return null;

      return members[0];
    }

    public FieldInfo[] GetFields()
    {
      return GetFields(DefaultLookup);
    }

    public FieldInfo[] GetFields(BindingFlags bindingAttr)
    {
      return GetMembersInternal<FieldInfo>(null, bindingAttr);
    }

    public EventInfo GetEvent(string name)
    {
      return GetEvent(name, DefaultLookup);
    }

    /// <summary>
    /// Follows the same rules as GetField: null when nothing matches, and an exception when more
    /// than one does.
    /// </summary>
    public EventInfo GetEvent(string name, BindingFlags bindingAttr)
    {
      var members = GetMembersInternal<EventInfo>(name, bindingAttr);

      if (members.Length > 1)
        throw new AmbiguousMatchException();

      if (members.Length == 0)
        return null;

      return members[0];
    }

    public EventInfo[] GetEvents()
    {
      return GetEvents(DefaultLookup);
    }

    public EventInfo[] GetEvents(BindingFlags bindingAttr)
    {
      return GetMembersInternal<EventInfo>(null, bindingAttr);
    }

    public TypeInfo GetNestedType(string name)
    {
      return GetNestedType(name, DefaultLookup);
    }

    /// <summary>
    /// Nested types are looked up in Items like any other member, so base types' nested types are
    /// found too unless DeclaredOnly is set.
    /// </summary>
    public TypeInfo GetNestedType(string name, BindingFlags bindingAttr)
    {
      var members = GetMembersInternal<TypeInfo>(name, bindingAttr);

      if (members.Length > 1)
        throw new AmbiguousMatchException();

      if (members.Length == 0)
        return null;

      return members[0];
    }

    public TypeInfo[] GetNestedTypes()
    {
      return GetNestedTypes(DefaultLookup);
    }

    public TypeInfo[] GetNestedTypes(BindingFlags bindingAttr)
    {
      return GetMembersInternal<TypeInfo>(null, bindingAttr);
    }

    /// <summary>
    /// Implementation behind the Bad sentinel. It is not an array, not generic, and has no
    /// interfaces or base type. Its type code is Empty and its modifiers are Public.
    /// </summary>
    class BadType : TypeInfo
    {
      public override string Name { get { return "bad"; } }

      public override Type UnderlyingSystemType { get { return typeof(object); } }

      public override TypeInfo BaseType { get { return null; } }

      public override bool IsArray { get { return false; } }

      public override bool IsPrimitive { get { return false; } }

      public override bool IsSystemObject { get { return false; } }

      public override bool IsValueType { get { return false; } }

      public override bool IsInterface { get { return false; } }

      public override TypeCode TypeCode { get { return TypeCode.Empty; } }

      public override TypeInfo DeclaringType { get { return null; } }

      public override Modifiers Modifiers { get { return Types.Modifiers.Public; } }

      public override bool IsGenericParameter { get { return false; } }

      public override bool IsGenericType { get { return false; } }

      public override bool ContainsGenericParameters { get { return false; } }

      public override TypeInfo MakeArrayType(int rank)
      {
        return this;
      }

      public override TypeInfo MakeGenericType(TypeInfo[] types)
      {
        return this;
      }

      public override TypeInfo GetElementType()
      {
        return null;
      }

      public override int GetArrayRank()
      {
        return 0;
      }

      public override TypeInfo GetGenericTypeDefinition()
      {
        return null;
      }

      public override TypeInfo[] GetGenericArguments()
      {
        return Array.Empty<TypeInfo>();
      }

      public override TypeInfo[] GetInterfaces()
      {
        return Array.Empty<TypeInfo>();
      }

      public override bool IsAssignableFrom(TypeInfo other)
      {
        return true;
      }

      public BadType() :
        base(null)
      {

      }
    }

    /// <summary>
    /// Implementation behind the Missing sentinel. The inherited IsAssignableFrom returns true when
    /// given this same instance, but for any other non-null type it reads IsArray and throws.
    /// </summary>
    class MissingType : TypeInfo
    {
      public override string Name { get { throw new NotImplementedException(); } }

      public override Type UnderlyingSystemType { get { throw new NotImplementedException(); } }

      public override TypeInfo BaseType { get { throw new NotImplementedException(); } }

      public override bool IsArray { get { throw new NotImplementedException(); } }

      public override bool IsPrimitive { get { throw new NotImplementedException(); } }

      public override bool IsSystemObject { get { throw new NotImplementedException(); } }

      public override bool IsValueType { get { throw new NotImplementedException(); } }

      public override bool IsInterface { get { throw new NotImplementedException(); } }

      public override TypeCode TypeCode { get { throw new NotImplementedException(); } }

      public override TypeInfo DeclaringType { get { throw new NotImplementedException(); } }

      public override Modifiers Modifiers { get { throw new NotImplementedException(); } }

      public override bool IsGenericParameter { get { throw new NotImplementedException(); } }

      public override bool IsGenericType { get { throw new NotImplementedException(); } }

      public override bool ContainsGenericParameters { get { throw new NotImplementedException(); } }

      public override TypeInfo MakeArrayType(int rank)
      {
        throw new NotImplementedException();
      }

      public override TypeInfo MakeGenericType(TypeInfo[] types)
      {
        throw new NotImplementedException();
      }

      public override TypeInfo GetElementType()
      {
        throw new NotImplementedException();
      }

      public override int GetArrayRank()
      {
        throw new NotImplementedException();
      }

      public override TypeInfo GetGenericTypeDefinition()
      {
        throw new NotImplementedException();
      }

      public override TypeInfo[] GetGenericArguments()
      {
        throw new NotImplementedException();
      }

      public override TypeInfo[] GetInterfaces()
      {
        throw new NotImplementedException();
      }

      public MissingType() :
        base(null)
      {

      }
    }

    /// <summary>
    /// Implementation behind the Null sentinel. IsAssignableFrom is false for every argument,
    /// itself included, and array or generic construction returns null.
    /// </summary>
    class NullType : TypeInfo
    {
      public override string Name { get { return "null"; } }

      public override Type UnderlyingSystemType { get { return null; } }

      public override TypeInfo BaseType { get { return null; } }

      public override bool IsArray { get { return false; } }

      public override bool IsPrimitive { get { return false; } }

      public override bool IsSystemObject { get { return false; } }

      public override bool IsValueType { get { return false; } }

      public override bool IsInterface { get { return false; } }

      public override TypeCode TypeCode { get { return TypeCode.Empty; } }

      public override TypeInfo DeclaringType { get { return null; } }

      public override Modifiers Modifiers { get { return Types.Modifiers.Public; } }

      public override bool IsGenericParameter { get { return false; } }

      public override bool IsGenericType { get { return false; } }

      public override bool ContainsGenericParameters { get { return false; } }

      public override TypeInfo MakeArrayType(int rank)
      {
        return null;
      }

      public override TypeInfo MakeGenericType(TypeInfo[] types)
      {
        return null;
      }

      public override TypeInfo GetElementType()
      {
        return null;
      }

      public override bool IsAssignableFrom(TypeInfo type)
      {
        return false;
      }

      public override int GetArrayRank()
      {
        return 0;
      }

      public override TypeInfo GetGenericTypeDefinition()
      {
        return null;
      }

      public override TypeInfo[] GetGenericArguments()
      {
        return Array.Empty<TypeInfo>();
      }

      public override TypeInfo[] GetInterfaces()
      {
        return Array.Empty<TypeInfo>();
      }

      public NullType() :
        base(null)
      {

      }
    }

    /// <summary>
    /// Implementation behind the Unknown sentinel. Like the null type it has no system type and its
    /// constructions return null. It keeps the base IsAssignableFrom, though, so it is assignable
    /// from itself, and for any other type the answer comes from IsSubclassOf.
    /// </summary>
    class UnknownType : TypeInfo
    {
      public override string Name { get { return "unknown"; } }

      public override Type UnderlyingSystemType { get { return null; } }

      public override TypeInfo BaseType { get { return null; } }

      public override bool IsArray { get { return false; } }

      public override bool IsPrimitive { get { return false; } }

      public override bool IsSystemObject { get { return false; } }

      public override bool IsValueType { get { return false; } }

      public override bool IsInterface { get { return false; } }

      public override TypeCode TypeCode { get { return TypeCode.Empty; } }

      public override TypeInfo DeclaringType { get { return null; } }

      public override Modifiers Modifiers { get { return Types.Modifiers.Public; } }

      public override bool IsGenericParameter { get { return false; } }

      public override bool IsGenericType { get { return false; } }

      public override bool ContainsGenericParameters { get { return false; } }

      public override TypeInfo MakeArrayType(int rank)
      {
        return null;
      }

      public override TypeInfo MakeGenericType(TypeInfo[] types)
      {
        return null;
      }

      public override TypeInfo GetElementType()
      {
        return null;
      }

      public override int GetArrayRank()
      {
        return 0;
      }

      public override TypeInfo GetGenericTypeDefinition()
      {
        return null;
      }

      public override TypeInfo[] GetGenericArguments()
      {
        return Array.Empty<TypeInfo>();
      }

      public override TypeInfo[] GetInterfaces()
      {
        return Array.Empty<TypeInfo>();
      }

      public UnknownType() :
        base(null)
      {

      }
    }
  }
}

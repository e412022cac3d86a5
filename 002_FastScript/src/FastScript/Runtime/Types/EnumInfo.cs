/*
 * Describes an enum type as a value type whose UnderlyingSystemType is the underlying type given
 * at construction rather than an enum type. It has no base type, interfaces or generic forms. The
 * underlying TypeInfo is resolved through ToType on first access and then cached. Array types are
 * built through ArrayHelper.
 */
using System;
using System.Reflection;

namespace FastScript.Runtime.Types
{
  public abstract class EnumInfo : TypeInfo
  {
    private TypeInfo _enumUnderlyingType;
    public Type EnumUnderlyingSystemType { get; }
    /// <summary>
    /// The result is cached in the field; while ToType returns null nothing is cached, so the
    /// lookup runs again on the next read.
    /// </summary>
    public TypeInfo EnumUnderlyingType => _enumUnderlyingType ?? (_enumUnderlyingType = this.ToType(EnumUnderlyingSystemType));
    public override TypeInfo BaseType => null;

    public override bool IsArray => false;

    public override bool IsPrimitive => false;

    public override bool IsSystemObject => false;

    public override bool IsValueType => true;

    public override bool IsInterface => false;

    /// <summary>
    /// The TypeCode stays Object even though UnderlyingSystemType is the underlying type, so checks
    /// keyed on TypeCode see an Object and not that type's numeric code.
    /// </summary>
    public override TypeCode TypeCode => TypeCode.Object;

    public override bool IsGenericParameter => false;

    public override bool IsGenericType => false;

    public override bool ContainsGenericParameters => false;

    /// <summary>
    /// A nested enum reports its enclosing type; otherwise this is null.
    /// </summary>
    public override TypeInfo DeclaringType => this.Parent as TypeInfo;

    public override Type UnderlyingSystemType => EnumUnderlyingSystemType;

    public override int GetArrayRank() => 0;

    public override TypeInfo GetElementType() => null;

    public override TypeInfo[] GetGenericArguments()
    {
      return Array.Empty<TypeInfo>();
    }

    public override TypeInfo GetGenericTypeDefinition() => null;

    public override TypeInfo[] GetInterfaces() => Array.Empty<TypeInfo>();

    public override TypeInfo MakeArrayType(int rank) => ArrayHelper.MakeArrayType(this, rank);

    public override TypeInfo MakeGenericType(TypeInfo[] types) => null;

    public EnumInfo(RuntimeObject parent, Type enumUnderlyingType) : base(parent)
    {
      this.EnumUnderlyingSystemType = enumUnderlyingType;
    }
  }
}

/*
 * Holds the type compatibility rules used when binding script expressions: implicit and explicit
 * assignability between TypeInfos, with extra literal cases for expressions. Those rules decide
 * when ImplicitCast wraps an expression in an ImplicitCastOperation. The file also finds the
 * element type of enumerable types, wraps struct-typed expressions for defensive copies, makes
 * such copies at run time, and collects the extension methods visible from a given scope.
 */
using FastScript.Runtime.Expressions;
using FastScript.Runtime.Operations;
using FastScript.Runtime.Types;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace FastScript.Runtime.Utils
{
  public static class TypeHelper
  {
    /// <summary>
    /// Checks run in a fixed order: Bad short-circuits, void never converts, user-defined
    /// conversions are tried, then TypeCode rules, then plain IsAssignableFrom. For a nullable
    /// target, both sides are compared by their nullable type codes.
    /// </summary>
    public static bool IsImplicitlyAssignableFrom(this TypeInfo left, TypeInfo right)
    {
      // if any of them are Bad, let's just bail
      // this prevents cascading errors
      if (left == TypeInfo.Bad || right == TypeInfo.Bad)
        return true;

      if (left.IsVoid || right.IsVoid)
        return false;

      // check for conversions
      if (right.HasImplicitConversion(left))
        return true;

      TypeCode leftCode = left.TypeCode;
      TypeCode rightCode = right.TypeCode;

      if (left.IsNullable)
      {
        leftCode = left.NullableTypeCode;
        rightCode = right.NullableTypeCode;
        if (left.GetNullableUnderlyingType() == right)
          return true; // T to T?, also for structs that have no TypeCode
      }

      // if righthand is null, check if we are value type
      if (rightCode == TypeCode.Empty)
        return leftCode <= TypeCode.DBNull || leftCode == TypeCode.String || left.IsNullable;

      // Boolean, DateTime and String accept only their own code. Numeric targets then accept any
      // numeric source whose code is not higher, with signed to unsigned blocked. For example,
      // Int32 (9) accepts Int16 (7) and Char (4); UInt32 (10) rejects Int16 because it is signed;
      // Int32 rejects UInt32 because 10 > 9.
      if (leftCode == TypeCode.Boolean || leftCode == TypeCode.DateTime || leftCode == TypeCode.String)
        return rightCode == leftCode;

      // all numeric types will cascade to each other, but a signed type does not convert to an unsigned one
      if (leftCode >= TypeCode.Char && leftCode <= TypeCode.Decimal)
        return leftCode >= rightCode && rightCode >= TypeCode.Char && !(OpHelper.IsSigned(rightCode) && OpHelper.IsUnsigned(leftCode));

      // Types that no TypeCode rule above settled fall back to the type's own assignability test.
      return left.IsAssignableFrom(right);
    }

    /// <summary>
    /// Adds literal cases on top of the type rule: constant zero is accepted for any enum, as are
    /// constant integers for which ConstHelper.IsConstantIntFitsIn accepts the target's nullable
    /// type code.
    /// </summary>
    public static bool IsImplicitlyAssignableFrom(this TypeInfo left, Expression right)
    {
      if (left.IsImplicitlyAssignableFrom(right.Type))
        return true;

      // we want to allow enum = 0, i.e. you can assign 0 to an enum
      if (left is EnumInfo && ConstHelper.IsConstantZero(right))
        return true;

      if (ConstHelper.IsConstantIntFitsIn(right, left.NullableTypeCode))
        return true;

      return false;
    }

    /// <summary>
    /// Looser than the implicit rules. A right side that is object converts to anything, and any
    /// numeric code converts to any other. Otherwise types convert if IsAssignableFrom holds in
    /// either direction, or if one is the nullable form of the other. Codes come from
    /// NullableTypeCodeOrEnum.
    /// </summary>
    public static bool IsExplicitlyAssignableFrom(this TypeInfo left, TypeInfo right)
    {
      // if any of them are Bad, let's just bail
      // this prevents cascading errors
      if (left == TypeInfo.Bad || right == TypeInfo.Bad)
        return true;

      if (left.IsVoid || right.IsVoid)
        return false;

      // check for conversions
      if (right.HasExplicitConversion(left))
        return true;

      TypeCode leftCode = left.NullableTypeCodeOrEnum;
      TypeCode rightCode = right.NullableTypeCodeOrEnum;

      if (right.IsSystemObject)
        return true;

      // if righthand is null, check if we are value type
      if (rightCode == TypeCode.Empty)
        return leftCode <= TypeCode.DBNull || leftCode == TypeCode.String || left.IsNullable;

      if (leftCode == TypeCode.Boolean || leftCode == TypeCode.DateTime || leftCode == TypeCode.String)
        return rightCode == leftCode;

      // all numeric types will cascade to each other
      if (leftCode >= TypeCode.Char && leftCode <= TypeCode.Decimal)
        return rightCode >= TypeCode.Char && rightCode <= TypeCode.Decimal;

      return left.IsAssignableFrom(right) || right.IsAssignableFrom(left)
        || left.GetNullableUnderlyingType() == right || right.GetNullableUnderlyingType() == left; // T? to T and back
    }

    /// <summary>
    /// Returns the expression unchanged when the types match or the target is object, and wraps it
    /// in an ImplicitCastOperation when the implicit rules allow. Otherwise it returns null.
    /// </summary>
    public static Expression ImplicitCast(RuntimeObject parent, Expression expression, TypeInfo targetType)
    {
      if (expression.Type == targetType)
        return expression;

      if (targetType.IsSystemObject)
        return expression; // no conversion necessary

      if (targetType.IsImplicitlyAssignableFrom(expression))
      {
        return new ImplicitCastOperation(parent, targetType) { Operand = expression };
      }

      return null;
    }

    /// <summary>
    /// On failure, result holds the original expression, so callers still have an expression to
    /// keep binding with.
    /// </summary>
    public static bool TryImplicitCast(RuntimeObject parent, Expression expression, TypeInfo targetType, out Expression result)
    {
      result = ImplicitCast(parent, expression, targetType);
      if (result == null)
      {
        result = expression;
        return false;
      }
      return true;
    }

    /// <summary>
    /// A value type gets its zero-initialized instance from Activator, for example 0 for int; every
    /// other type gets null.
    /// </summary>
    public static object GetDefaultValue(Type type)
    {
      if (!type.IsValueType)
        return null;
      return Activator.CreateInstance(type);
    }

    /// <summary>
    /// The order is: Bad passes through; arrays give their element type; types not assignable to
    /// IEnumerable give null; IEnumerable&lt;T&gt; itself gives T; otherwise the first implemented
    /// IEnumerable&lt;T&gt; interface gives T. A type with only non-generic IEnumerable gives
    /// object.
    /// </summary>
    public static TypeInfo GetIEnumerableElementType(TypeInfo type)
    {
      if (type == TypeInfo.Bad)
        return type;

      if (type.IsArray)
        return type.GetElementType();

      var iEnumerableType = type.ToType(typeof(IEnumerable));
      var iEnumerableGenericType = type.ToType(typeof(IEnumerable<>));

      if (!iEnumerableType.IsAssignableFrom(type))
        return null;

      if (type.IsInterface && type.IsGenericType && type.GetGenericTypeDefinition() == iEnumerableGenericType)
        return type.GetGenericArguments()[0];

      return type.GetInterfaces()
        .Where(x => x.IsGenericType && x.GetGenericTypeDefinition() == iEnumerableGenericType)
        .Select(x => x.GetGenericArguments()[0]).FirstOrDefault() ?? type.ToType(typeof(object));
    }

    /// <summary>
    /// Value types whose nullable type code is Object are wrapped in DefensiveCopyExpression;
    /// constructor call expressions are left as they are.
    /// </summary>
    public static Expression DefensiveCopyIfNeeded(Expression expression)
    {
      if (expression == null)
        return null;

      if (expression.Type.NullableTypeCode == TypeCode.Object && expression.Type.IsValueType &&
        !(expression is ConstructorCallExpression))
      {
        return new DefensiveCopyExpression(expression);
      }

      return expression;
    }


    /// <summary>
    /// DataContext values are copied through Clone. Other values are shallow-copied by calling
    /// object.MemberwiseClone through reflection, because that method is protected and cannot be
    /// called directly.
    /// </summary>
    public static object DefensiveCopyStruct(object value)
    {
      if (value == null)
        return null;

      if (value is DataContext context)
        return context.Clone();

      return typeof(object).GetMethod("MemberwiseClone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(value, null);
    }

    /// <summary>
    /// Searches only extension containers whose parent namespace is in scope. A null name matches
    /// every name, and names are compared with the language's case sensitivity. Generic definitions
    /// are kept without checking their first parameter against targetType.
    /// </summary>
    public static MethodInfo[] GetExtensionMethods(this RuntimeObject context, string name, TypeInfo targetType)
    {
      var methods = new List<MethodInfo>();

      var namespaces = context.GetNamespacesAvailable();
      bool caseSensitive = context.TypeSystem().LanguageProvider.CaseSensitive;

      foreach (var t in context.TypeSystem().Extensions)
      {
        if (namespaces.Contains(t.Parent))
        {
          var extensions = t.Items.OfType<MethodInfo>()
                                  .Where(x => x.IsExtension && (name == null || String.Compare(name, x.Name, !caseSensitive) == 0) &&
                                    (x.IsGenericMethodDefinition || x.Parameters[0].Type.IsAssignableFrom(targetType)));

          methods.AddRange(extensions);
        }
      }
      return methods.ToArray();
    }
  }
}

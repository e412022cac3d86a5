using FastScript.Runtime.Types;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FastScript.Runtime.Utils
{
  /// <summary>
  /// Finds the user-defined operators and conversions (static op_... methods) of script and .NET types.
  /// </summary>
  public static class OpBinder
  {
    // Static members of the type and its base types, of any access, not of the type's parents
    private const SearchFlags OperatorFlags = SearchFlags.Static | SearchFlags.TypeMember | SearchFlags.BaseItems | SearchFlags.ThisMemberOnly;

    private static bool HasOperators(TypeInfo type)
    {
      // The placeholder types for errors, null, unknown or missing have no operators.
      return type != null && type != TypeInfo.Bad && type != TypeInfo.Null && type != TypeInfo.Unknown && type != TypeInfo.Missing;
    }

    private static void AddOperators(List<MethodInfo> operators, TypeInfo type, string name)
    {
      // a method group's delegate type (DelegateExpression: no name) has no type in C#, so no operators of its own
      if (!HasOperators(type) || type is DelegateInfo && string.IsNullOrEmpty(type.Name))
        return;

      foreach (var item in type.FindItems(name, OperatorFlags))
      {
        // The same operator can be found through both operands, for example when they share a base
        // type. A duplicate would tie with itself and read as ambiguous.
        if (item is MethodInfo method && method.IsStatic && !operators.Contains(method))
          operators.Add(method);
      }
    }

    private static MethodInfo Bind(List<MethodInfo> operators, TypeInfo[] operandTypes)
    {
      if (operators.Count == 0)
        return null;

      try
      {
        // Binding uses types only, so ref/out/in are not checked and there is no relaxed pass. No
        // match gives null, and a tie becomes an ArgumentException.
        return MethodBinder.BindToMember(operators, null, operandTypes) as MethodInfo;
      }
      catch (MissingMemberException)
      {
        return null;
      }
      catch (System.Reflection.AmbiguousMatchException e)
      {
        throw new ArgumentException(e.Message, e);
      }
    }

    /// <summary>
    /// Gets the user-defined unary operator (e.g. op_UnaryNegation) of the operand's type or its base types that
    /// takes the operand.
    /// </summary>
    /// <returns>The operator method, or null if there is none.</returns>
    /// <exception cref="ArgumentException">Several operators take the operand and none is better.</exception>
    public static MethodInfo GetMethodForOperation(TypeInfo operand, UnaryOp op)
    {
      var operators = new List<MethodInfo>();
      AddOperators(operators, operand, op.GetOpMethodName());
      return Bind(operators, new[] { operand });
    }

    /// <summary>
    /// Gets the user-defined binary operator (e.g. op_Addition) of either operand's type or their base types that
    /// takes the operands (with implicit conversions).
    /// </summary>
    /// <returns>The operator method, or null if there is none.</returns>
    /// <exception cref="ArgumentException">Several operators take the operands and none is better.</exception>
    public static MethodInfo GetMethodForOperation(TypeInfo left, TypeInfo right, BinaryOp op)
    {
      var operators = new List<MethodInfo>();
      var name = op.GetOpMethodName();
      // The types of both operands are searched, as C# does for binary operators.
      AddOperators(operators, left, name);
      AddOperators(operators, right, name);
      return Bind(operators, new[] { left, right });
    }

    /// <summary>
    /// Gets the op_Implicit method, declared on either type (or a base type), that takes <paramref name="from"/>
    /// (the same type or a base type or interface of it) and returns <paramref name="to"/>. Never throws.
    /// </summary>
    /// <returns>The conversion method, or null if there is none.</returns>
    public static MethodInfo GetImplicitConversionMethod(TypeInfo from, TypeInfo to)
    {
      return GetConversionMethod(from, to, "op_Implicit");
    }

    /// <summary>
    /// Gets the op_Explicit method, declared on either type (or a base type), that takes <paramref name="from"/>
    /// (the same type or a base type or interface of it) and returns <paramref name="to"/>. Never throws.
    /// </summary>
    /// <returns>The conversion method, or null if there is none.</returns>
    public static MethodInfo GetExplicitConversionMethod(TypeInfo from, TypeInfo to)
    {
      return GetConversionMethod(from, to, "op_Explicit");
    }

    private static MethodInfo GetConversionMethod(TypeInfo from, TypeInfo to, string name)
    {
      // Called by TypeHelper.IsImplicitlyAssignableFrom, so the parameter test must not use it (no recursion)
      if (!HasOperators(from) || !HasOperators(to) || from == to)
        return null;

      var operators = new List<MethodInfo>();
      AddOperators(operators, from, name);
      AddOperators(operators, to, name);
      // The return type must be exactly to. A parameter of exactly from beats one of a base type
      // or interface. Among equal matches, the stable sort keeps from's operators first.
      return operators.Where(x => x.Parameters.Count == 1 && x.ReturnType == to)
        .Where(x => x.Parameters[0].Type == from || x.Parameters[0].Type.IsAssignableFrom(from))
        .OrderBy(x => x.Parameters[0].Type == from ? 0 : 1).FirstOrDefault();
    }
  }
}

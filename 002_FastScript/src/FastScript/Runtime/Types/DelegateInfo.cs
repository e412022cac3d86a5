/*
 * Describes a script delegate type as a TypeInfo whose system type is object, with no base type,
 * interfaces, arrays or generic forms. A derived type supplies ReturnType and Parameters and calls
 * AddMembers. AddMembers creates four members that register themselves on the type: a constructor
 * that passes its single argument through, an Invoke method that forwards to the ScriptDelegate
 * instance, and static addition and subtraction operators that combine delegates. Signatures are
 * compared by return type and parameters, both for assignability and for IsSameSignature.
 */
using FastScript.Runtime.Utils;
using System;
using System.Reflection;

namespace FastScript.Runtime.Types
{
  public abstract class DelegateInfo : TypeInfo, IDataContextOwner, INamedItem
  {
    public override Type UnderlyingSystemType => typeof(object);

    public override TypeInfo BaseType => null;

    public override bool IsArray => false;

    public override bool IsPrimitive => false;

    public override bool IsSystemObject => false;

    public override bool IsValueType => false;

    public override bool IsInterface => false;

    public override TypeCode TypeCode => TypeCode.Object;

    public override bool IsGenericParameter => false;

    public override bool IsGenericType => false;

    public override bool ContainsGenericParameters => false;

    public override TypeInfo DeclaringType => null;

    public abstract TypeInfo ReturnType { get; }

    public abstract Parameter[] Parameters { get; }

    public override int GetArrayRank() => 0;

    public override TypeInfo GetElementType() => null;

    public override TypeInfo[] GetGenericArguments() => Array.Empty<TypeInfo>();

    public override TypeInfo GetGenericTypeDefinition() => null;

    public override TypeInfo[] GetInterfaces() => Array.Empty<TypeInfo>();

    public override TypeInfo MakeArrayType(int rank) => null;

    public override TypeInfo MakeGenericType(TypeInfo[] types) => null;

    /// <summary>
    /// Only delegate types can match. Return types must be the same TypeInfo object and parameter
    /// counts must be equal. Each parameter type of this type must be assignable to the right
    /// type's parameter at the same position, so the check runs from this side into the right side.
    /// </summary>
    public override bool IsAssignableFrom(TypeInfo type)
    {
      if (!(type is DelegateInfo right))
        return false;

      if (ReturnType != right.ReturnType)
        return false;

      if (Parameters.Length != right.Parameters.Length)
        return false;

      for (int n = 0; n < Parameters.Length; n++)
      {
        if (!right.Parameters[n].Type.IsAssignableFrom(Parameters[n].Type))
          return false;
      }

      return true;
    }

    /// <summary>
    /// Parameters are checked first, so a difference in only the return type is reported as
    /// ReturnTypesNotMatch rather than NotMatch.
    /// </summary>
    public SignatureResult IsSameSignature(DelegateInfo other)

    {
      if (other == null)
        return SignatureResult.NotMatch;

      if (!this.Parameters.IsSameParameters(other.Parameters))
        return SignatureResult.NotMatch;

      if (this.ReturnType != other.ReturnType)
        return SignatureResult.ReturnTypesNotMatch;

      return SignatureResult.Match;
    }

    /// <summary>
    /// For a return type named R and parameters named A and B, this gives "Delegate R(A, B)".
    /// </summary>
    public override string ToString()
    {
      string result = "Delegate " + this.ReturnType.Name + "(";
      string comma = "";

      foreach (var param in this.Parameters)
      {
        result += comma + param.Type.Name;
        comma = ", ";
      }

      result += ")";
      return result;
    }

    /// <summary>
    /// Static operator method for delegate addition and subtraction; its name comes from the
    /// operator's method name.
    /// </summary>
    private class DelegateOperation : CustomMethod
    {
      public BinaryOp Op { get; }

      public override Modifiers Modifiers => Modifiers.Public | Modifiers.Static;

      /// <summary>
      /// Builds a new ScriptDelegate from the left operand, then adds or removes the right one. A
      /// result with no entries becomes null, so removing the last handler yields null.
      /// </summary>
      private ScriptDelegate GetDelegate(object d1, object d2)
      {
        var result = new ScriptDelegate(d1 as ScriptDelegate);

        if (this.Op == BinaryOp.Addition)
          result.Add(d2 as ScriptDelegate);
        else
          result.Remove(d2 as ScriptDelegate);

        return result.Count == 0 ? null : result;
      }

      /// <summary>
      /// args[0] and args[1] are the left and right operands; instance is ignored because the
      /// operator is static.
      /// </summary>
      public override object Invoke(object instance, object[] args)
      {
        return this.GetDelegate(args[0], args[1]);
      }

      public override object Invoke(object instance, DataContext callingContext, Expression[] args)
      {
        return this.GetDelegate(args[0].GetValue(callingContext), args[1].GetValue(callingContext));
      }

      public DelegateOperation(DelegateInfo parent, BinaryOp op, TypeInfo returnType, TypeInfo[] paramTypes) :
        base(parent, op.GetOpMethodName(), returnType, paramTypes)
      {
        Op = op;
      }
    }

    /// <summary>
    /// Constructor that takes one argument of the delegate type itself and returns it unchanged, so
    /// constructing from a delegate value yields that same value.
    /// </summary>
    private class DelegateConstructor : ConstructorInfo, IDataContextOwner
    {
      private int _slotCount;
      int IDataContextOwner.AddSlot(RuntimeObject obj)
      {
        return _slotCount++;
      }
      public override string Name => ".ctor";
      public override TypeInfo ReturnType => this.Parent as TypeInfo; // same as DeclaringType
      public override TypeInfo DeclaringType => this.Parent as TypeInfo;
      public override Modifiers Modifiers => Modifiers.Public;
      public override object Invoke(object[] args)
      {
        return args[0];
      }

      public override object Invoke(DataContext callingContext, Expression[] args)
      {
        return args[0].GetValue(callingContext);
      }

      public DelegateConstructor(DelegateInfo parent) : base(parent)
      {
        _slotCount = 0;
        this.Parameters.Add(new Parameter(this, "", parent, false, ParameterModifier.None, false, null));
        this.AddToScope();
      }
    }

    /// <summary>
    /// Instance method named Invoke with the delegate type's own return type and parameters; the
    /// call goes to the ScriptDelegate passed as the instance.
    /// </summary>
    private class InvokeMethod : CustomMethod
    {
      public override Modifiers Modifiers => Modifiers.Public;

      public override object Invoke(object instance, object[] args)
      {
        var sd = instance as ScriptDelegate;
        return sd.Invoke(args);
      }

      public override object Invoke(object instance, DataContext callingContext, Expression[] args)
      {
        var sd = instance as ScriptDelegate;
        return sd.Invoke(callingContext, args);
      }

      public InvokeMethod(DelegateInfo parent) : base(parent, "Invoke", parent.ReturnType, parent.Parameters)
      {
      }
    }

    /// <summary>
    /// Each AddSlot call returns the next index, starting at 0.
    /// </summary>
    private int _slotCount; // not thread safe
    int IDataContextOwner.AddSlot(RuntimeObject obj)
    {
      return _slotCount++;
    }

    /// <summary>
    /// Must run after ReturnType and Parameters can be read, because InvokeMethod takes them at
    /// construction. Both operators take two operands of this delegate type and return this
    /// delegate type.
    /// </summary>
    protected void AddMembers()
    {
      new DelegateConstructor(this);
      new InvokeMethod(this);

      new DelegateOperation(this, BinaryOp.Addition, this, new[] { this, this });
      new DelegateOperation(this, BinaryOp.Subtract, this, new[] { this, this });
    }

    public DelegateInfo(RuntimeObject parent) : base(parent)
    {
      _slotCount = 0;
    }
  }
}

/*
 * Builds the root script type, whose BaseType is null, and gives it built-in GetType, ToString,
 * Equals and GetHashCode methods. The methods are not created in the constructor. They are created
 * when the Items collection raises its Init event, which the constructor subscribes to. Three of
 * the methods are kept in properties and GetType is not. Each method carries a VmtSlot through
 * IVirtualMember, as other virtual members do.
 */
using System;

namespace FastScript.Runtime.Types;

public class ScriptBaseClass : ScriptTypeInfo
{
  private abstract class BaseClassMethod : CustomMethod, IVirtualMember
  {
    public override Modifiers Modifiers => Modifiers.Public | Modifiers.Virtual;
    int IVirtualMember.VmtSlot { get; set; }
    /// <summary>
    /// Forwards the virtual-member signature check to MethodInfo's comparison. A member that is not
    /// a method casts to null before the comparison.
    /// </summary>
    SignatureResult IVirtualMember.IsSameSignature(IVirtualMember other) => IsSameSignature(other as MethodInfo);

    protected BaseClassMethod(RuntimeObject parent, string name, TypeInfo returnType, TypeInfo[] paramTypes) :
      base(parent, name, returnType, paramTypes)
    {
      // nothing to do
    }
  }

  private class BaseClassGetTypeMethod : BaseClassMethod
  {
    /// <summary>
    /// GetType drops the Virtual flag that the other base methods get from BaseClassMethod.
    /// </summary>
    public override Modifiers Modifiers => Modifiers.Public;

    public override object Invoke(object instance, object[] args)
    {
      // Returns the host .NET type of the instance object, or null for a null instance.
      return instance?.GetType();
    }

    public override object Invoke(object instance, DataContext callingContext, Expression[] args)
    {
      return instance?.GetType();
    }

    public BaseClassGetTypeMethod(RuntimeObject parent) :
      base(parent, "GetType", parent.ToType(typeof(Type)), [])
    {
      // nothing to do
    }
  }

  private class BaseClassToStringMethod : BaseClassMethod
  {
    public override object Invoke(object instance, object[] args)
    {
      // Returns the full name of the TypeInfo that owns the instance's DataContext. A
      // non-DataContext instance, or an owner that is not a TypeInfo, gives an empty string, never
      // null.
      return (instance as DataContext)?.Owner as TypeInfo is { } ti ? ti.FullName : "";
    }

    public override object Invoke(object instance, DataContext callingContext, Expression[] args)
    {
      return Invoke(instance, null);
    }

    public BaseClassToStringMethod(RuntimeObject parent) :
      base(parent, "ToString", parent.ToType(typeof(string)), [])
    {
      // nothing to do
    }
  }

  private class BaseClassEqualsMethod : BaseClassMethod
  {
    public override object Invoke(object instance, object[] args)
    {
      // The default implementation is a simple reference comparison
      return instance == args[0];
    }

    /// <summary>
    /// The argument expression is evaluated in the calling context before the reference comparison.
    /// </summary>
    public override object Invoke(object instance, DataContext callingContext, Expression[] args)
    {
      // The default implementation is a simple reference comparison
      return instance == args[0].GetValue(callingContext);
    }

    public BaseClassEqualsMethod(RuntimeObject parent) :
      base(parent, "Equals", parent.ToType(typeof(bool)), [parent.ToType(typeof(object))])
    {
      // nothing to do
    }
  }

  private class BaseClassGetHashCodeMethod : BaseClassMethod
  {
    public override object Invoke(object instance, object[] args)
    {
      // Uses the DataContext's stored HashCode. Any other instance, including null, hashes to 0.
      return instance is DataContext dc ? dc.HashCode : 0;
    }

    public override object Invoke(object instance, DataContext callingContext, Expression[] args)
    {
      return Invoke(instance, null);
    }

    public BaseClassGetHashCodeMethod(RuntimeObject parent) :
      base(parent, "GetHashCode", parent.ToType(typeof(int)), [])
    {
      // nothing to do
    }
  }

  public MethodInfo ToStringMethod { get; private set; }
  public MethodInfo EqualsMethod { get; private set; }
  public MethodInfo GetHashCodeMethod { get; private set; }

  /// <summary>
  /// A null BaseType marks this type as the top of the script class hierarchy.
  /// </summary>
  public override TypeInfo BaseType => null;

  private void Items_Init(object sender, EventArgs e)
  {
    // The methods are defined here because the BaseType must be already resolved

    new BaseClassGetTypeMethod(this);
    // The GetType method is registered only through its constructor. Only these three methods are
    // exposed as properties.
    ToStringMethod = new BaseClassToStringMethod(this);
    EqualsMethod = new BaseClassEqualsMethod(this);
    GetHashCodeMethod = new BaseClassGetHashCodeMethod(this);
  }

  public ScriptBaseClass(RuntimeObject parent) : base(parent, "", Modifiers.Public, false, false)
  {
    // Until Items raises Init, the type has none of its base methods.
    Items.Init += Items_Init;
  }
}

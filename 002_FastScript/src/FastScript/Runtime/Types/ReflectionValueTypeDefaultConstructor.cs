/*
 * Supplies a public parameterless constructor for a reflected value type. Both Invoke overloads
 * ignore their arguments and return the default value of the type's UnderlyingSystemType, and the
 * constructor registers itself in the parent's scope when it is created.
 */
using FastScript.Runtime.Utils;

namespace FastScript.Runtime.Types;

internal class ReflectionValueTypeDefaultConstructor : ConstructorInfo
{
  public override string Name => ".ctor";
  public override TypeInfo DeclaringType { get; }
  public override TypeInfo ReturnType { get; }
  public override Modifiers Modifiers => Modifiers.Public;

  public override object Invoke(object[] args)
  {
    return TypeHelper.GetDefaultValue(ReturnType.UnderlyingSystemType);
  }

  public override object Invoke(DataContext callingContext, Expression[] args)
  {
    return Invoke(null);
  }

  public ReflectionValueTypeDefaultConstructor(TypeInfo parent) : base(parent)
  {
    DeclaringType = parent;
    ReturnType = parent;
    this.AddToScope();
  }
}

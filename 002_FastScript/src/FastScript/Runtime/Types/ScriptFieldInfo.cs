/*
 * Backs a mutable script field with a slot reserved in its parent's data-context layout at
 * construction. Reads and writes locate the DataContext owned by that parent and access the slot
 * there.
 */
using System;
using FastScript.Runtime.Utils;

namespace FastScript.Runtime.Types;

public class ScriptFieldInfo : ScriptFieldBase
{
  private readonly IDataContextOwner _owner;
  private readonly int _slot;

  public override bool IsConstant => false;

  public override bool IsReadonly(RuntimeObject caller)
  {
    // Readonly fields stay writable only for callers where IsAccessibleFromConstructor holds.
    return (Modifiers & Modifiers.Readonly) != 0 && !this.IsAccessibleFromConstructor(caller);
  }

  public void Init(DataContext context)
  {
    // Uses the initializer if there is one, else a fresh instance of a script struct type, else
    // the .NET default of the underlying type.
    SetValue(context, Initializer != null ? Initializer.GetValue(context) : Type is ScriptTypeInfo { IsValueType: true } structType ? structType.CreateInstance() : TypeHelper.GetDefaultValue(Type.UnderlyingSystemType));
  }

  private DataContext GetContext(object instance)
  {
    // Static fields ignore the instance and use the type's static context.
    var context = IsStatic ? (Parent as ScriptTypeInfo).StaticContext.GetDataContext() : instance as DataContext;
    context = context.InstanceContext;

    // When the instance context belongs to another owner, such as a derived type, the search walks
    // to the context this field's owner created.
    if (context.Owner != _owner)
    {
      context = context.FindOwnedBy(_owner);

      // Note that context can be null
      if (context == null)
      {
        throw new Exception("Cannot find DataContext");
      }
    }

    return context;
  }

  public override object GetValue(object instance)
  {
    return GetContext(instance).GetValue(_slot);
  }

  public override void SetValue(object instance, object value)
  {
    GetContext(instance).SetValue(_slot, value);
  }

  public ScriptFieldInfo(RuntimeObject parent, string name, TypeInfo type, Modifiers modifiers) :
    base(parent, name, type, modifiers)
  {
    _owner = Parent as IDataContextOwner;
    _slot = _owner.AddSlot(this);
    this.AddToScope();
  }
}

/*
 * Describes a script event whose handlers go either into a backing field holding a ScriptDelegate
 * or through explicit add and remove accessor methods. The Create methods build the backing field
 * or the accessors on the event's parent. They are private, and static when the event is static.
 * They must run before AddHandler or RemoveHandler can do anything: with neither the field nor an
 * accessor set, both calls do nothing.
 */
namespace FastScript.Runtime.Types;

public class ScriptEventInfo : EventInfo, IVirtualMember, IInterfaceMember
{
  private class EventMethod : ScriptMethodInfo
  {
    public override bool IsSpecialName => true;

    /// <summary>
    /// Each accessor returns void and takes a single parameter of the event handler type, named by
    /// the caller.
    /// </summary>
    public EventMethod(RuntimeObject parent, string name, TypeInfo eventHandlerType, Modifiers modifiers, string valueParamName) :
      base(parent, name, parent.ToType(typeof(void)), modifiers, false)
    {
      // event accessors always return void
      Parameters.Add(new Parameter(this, valueParamName, eventHandlerType, false, ParameterModifier.None, false, null));
    }
  }

  public ScriptMethodInfo AddMethod { get; private set; }
  public ScriptMethodInfo RemoveMethod { get; private set; }
  public ScriptFieldInfo BackingField { get; private set; }

  public override string Name { get; }
  public override DelegateInfo EventHandlerType { get; }
  public override TypeInfo DeclaringType => Parent as TypeInfo;
  public override Modifiers Modifiers { get; }

  public bool IsAutoEvent => BackingField != null;

  int IVirtualMember.VmtSlot { get; set; }
  /// <summary>
  /// Both signature checks cast the other member to EventInfo. A non-event member casts to null
  /// before the comparison.
  /// </summary>
  SignatureResult IVirtualMember.IsSameSignature(IVirtualMember other) => IsSameSignature(other as EventInfo);
  SignatureResult IInterfaceMember.IsSameSignature(IInterfaceMember other) => IsSameSignature(other as EventInfo);

  public ScriptMethodInfo CreateAddMethod(string valueParamName)
  {
    var modifiers = Modifiers.Private;

    if (IsStatic)
    {
      modifiers |= Modifiers.Static;
    }

    AddMethod = new EventMethod(Parent, "add_" + Name, EventHandlerType, modifiers, valueParamName);

    return AddMethod;
  }

  public ScriptMethodInfo CreateRemoveMethod(string valueParamName)
  {
    var modifiers = Modifiers.Private;

    if (IsStatic)
    {
      modifiers |= Modifiers.Static;
    }

    RemoveMethod = new EventMethod(Parent, "remove_" + Name, EventHandlerType, modifiers, valueParamName);

    return RemoveMethod;
  }

  public ScriptFieldInfo CreateBackingField()
  {
    var modifiers = Modifiers.Private;

    if (IsStatic)
    {
      modifiers |= Modifiers.Static;
    }

    BackingField = new ScriptFieldInfo(Parent, Name + "_backingfield", EventHandlerType, modifiers);

    return BackingField;
  }

  public override void AddHandler(object target, ScriptDelegate d)
  {
    var dc = target as DataContext;

    if (BackingField != null)
    {
      // An existing combined delegate is extended in place.
      var sd = BackingField.GetValue(dc) as ScriptDelegate;

      if (sd != null)
      {
        sd.Add(d);
      }
      else
      {
        // Stores a copy of d, so later changes to d's list do not alter the field.
        BackingField.SetValue(dc, new ScriptDelegate(d));
      }

      return;
    }
    
    // The target DataContext is the instance and d is the only argument.
    AddMethod?.Invoke(dc, [d]);
  }

  public override void RemoveHandler(object target, ScriptDelegate d)
  {
    var dc = target as DataContext;

    if (BackingField != null)
    {
      var sd = BackingField.GetValue(dc) as ScriptDelegate;
      sd?.Remove(d);
      // An emptied delegate is replaced by null, so the field reads as having no subscribers.
      if (sd?.Count == 0)
        BackingField.SetValue(dc, null);
      return;
    }
    
    RemoveMethod?.Invoke(dc, [d]);
  }

  public ScriptEventInfo(RuntimeObject parent, string name, DelegateInfo type, Modifiers modifiers) : base(parent)
  {
    Name = name;
    EventHandlerType = type;
    Modifiers = modifiers;
    this.AddToScope();
  }
}

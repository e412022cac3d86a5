/*
 * Base for event members. Subclasses attach and detach ScriptDelegate handlers on a target object.
 * Two events have the same signature exactly when their handler delegate types do, and a null
 * other gives NotMatch.
 */
using System.Reflection;

namespace FastScript.Runtime.Types
{
  public abstract class EventInfo : MemberInfo
  {
    public abstract DelegateInfo EventHandlerType { get; }

    public abstract void AddHandler(object target, ScriptDelegate d);
    public abstract void RemoveHandler(object target, ScriptDelegate d);

    public SignatureResult IsSameSignature(EventInfo other)
    {
      if (other == null)
        return SignatureResult.NotMatch;

      return this.EventHandlerType.IsSameSignature(other.EventHandlerType);
    }

    public override string ToString()
    {
      return $"Event {this.Name}: {EventHandlerType}";
    }

    public EventInfo(RuntimeObject parent) : base(parent)
    {
    }
  }
}

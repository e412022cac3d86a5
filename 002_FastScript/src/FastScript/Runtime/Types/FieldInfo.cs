/*
 * Base for field members: typed value access by instance, a constant flag, and a readonly check
 * that depends on which runtime object asks; it displays as "Field name: type".
 */
using System;
using System.Reflection;

namespace FastScript.Runtime.Types
{
  public abstract class FieldInfo : MemberInfo
  {
    public abstract TypeInfo Type { get; }

    public abstract bool IsConstant { get; }

    public abstract bool IsReadonly(RuntimeObject caller);

    public abstract object GetValue(object instance);
    public abstract void SetValue(object instance, object value);

    public override string ToString()
    {
      return $"Field {this.Name}: {this.Type}";
    }

    public FieldInfo(RuntimeObject parent) : base(parent)
    {
    }
  }
}

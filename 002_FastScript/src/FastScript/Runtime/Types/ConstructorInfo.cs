/*
 * Base for constructor members: always void and never generic, with two Invoke forms, one taking
 * evaluated argument values and one taking unevaluated expressions plus the calling context.
 */
using System;

namespace FastScript.Runtime.Types
{
  public abstract class ConstructorInfo : MethodBase
  {
    public override bool IsVoid => true;

    public override bool IsGenericMethodDefinition => false;

    public override TypeInfo[] GetGenericArguments() => Array.Empty<TypeInfo>();

    public abstract object Invoke(object[] args);
    public abstract object Invoke(DataContext callingContext, Expression[] args);

    public ConstructorInfo(TypeInfo parent) : base(parent)
    {
    }
  }
}

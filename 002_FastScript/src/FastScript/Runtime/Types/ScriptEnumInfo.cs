/*
 * Describes a script enum type with a given name, modifiers and .NET underlying type, and
 * registers itself in the parent's scope on construction.
 */
using System;

namespace FastScript.Runtime.Types;

public class ScriptEnumInfo : EnumInfo
{
  public override string Name { get; }
  public override Modifiers Modifiers { get; }

  public ScriptEnumInfo(RuntimeObject parent, string name, Type enumUnderlyingType, Modifiers modifiers) :
    base(parent, enumUnderlyingType)
  {
    Name = name;
    Modifiers = modifiers;
    this.AddToScope();
  }
}

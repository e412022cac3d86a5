/*
 * Common base for script fields. It stores the name, type and modifiers given at construction and
 * reports the parent as the declaring type when the parent is a TypeInfo. It also holds an
 * optional Initializer expression that subclasses evaluate.
 */
namespace FastScript.Runtime.Types;

public abstract class ScriptFieldBase : FieldInfo
{
  public override string Name { get; }
  public override TypeInfo Type { get; }
  public override TypeInfo DeclaringType => Parent as TypeInfo;
  public override Modifiers Modifiers { get; }

  public Expression Initializer { get; set; }

  public ScriptFieldBase(RuntimeObject parent, string name, TypeInfo type, Modifiers modifiers) : base(parent)
  {
    Name = name;
    Type = type;
    Modifiers = modifiers;
  }
}

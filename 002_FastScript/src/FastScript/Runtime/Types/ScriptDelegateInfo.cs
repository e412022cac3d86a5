/*
 * Describes a script-declared delegate type. Its name, modifiers, return type and parameters are
 * fixed at construction, after which it registers in scope and calls AddMembers. The second
 * constructor takes the signature of an existing method and copies its parameters into a new
 * array.
 */
namespace FastScript.Runtime.Types;

public class ScriptDelegateInfo : DelegateInfo
{
  public override TypeInfo ReturnType { get; }
  public override Parameter[] Parameters { get; }
  public override string Name { get; }
  public override Modifiers Modifiers { get; }

  public ScriptDelegateInfo(RuntimeObject parent, string name, Modifiers modifiers, TypeInfo returnType,
      Parameter[] parameters) : base(parent)
  {
    Name = name;
    Modifiers = modifiers;

    ReturnType = returnType;

    Parameters = parameters;
    this.AddToScope();
    AddMembers();
  }

  public ScriptDelegateInfo(RuntimeObject parent, string name, Modifiers modifiers, MethodInfo method) : this(parent,
      name, modifiers, method.ReturnType, [.. method.Parameters])
  {
  }
}

/*
 * Runs a script method. Each call creates a DataContext with a slot for every variable registered
 * through AddSlot. That context is parented to the instance context, or, for a local function, to
 * the enclosing owner's context. The method then binds the arguments, executes Body, copies back
 * by-ref arguments and returns the hidden return variable's value. Static non-local methods use
 * the type's static context as their instance. Generic use is not supported: GetGenericArguments
 * and MakeGenericMethod return null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace FastScript.Runtime.Types;

public class ScriptMethodInfo : MethodInfo, INameScope, IDataContextOwner, IVirtualMember, IInterfaceMember
{
  private List<Variable> _variables;
  private int _slotCount;
  private bool _isExtension;

  public override string Name { get; }
  private Variable ReturnValue { get; }
  public Statement Body { get; set; }

  public override TypeInfo DeclaringType { get; }
  public override TypeInfo ReturnType { get; }
  public override Modifiers Modifiers { get; }
  public bool IsLocalFunction { get; }

  public override bool IsExtension => _isExtension;
  public override bool IsGenericMethodDefinition => false;

  public override TypeInfo[] GetGenericArguments()
  {
    return null;
  }

  public override MethodInfo MakeGenericMethod(TypeInfo[] arguments) => null;

  public ReadOnlyCollection<Variable> Variables => _variables.AsReadOnly();

  int IDataContextOwner.AddSlot(RuntimeObject obj)
  {
    // A slot index equals its position in _variables. Objects that are not Variables add null
    // entries.
    _variables.Add(obj as Variable);
    return _slotCount++;
  }

  int IVirtualMember.VmtSlot { get; set; }
  SignatureResult IVirtualMember.IsSameSignature(IVirtualMember other) => IsSameSignature(other as MethodInfo);
  SignatureResult IInterfaceMember.IsSameSignature(IInterfaceMember other) => IsSameSignature(other as MethodInfo);

  protected DataContext CreateContext(DataContext context)
  {
    if (IsLocalFunction)
    {
      // Parents a local function to the nearest context owned by its enclosing data-context owner,
      // so it sees that method's locals.
      context = context.FindOwnedBy(this.FindParentOfType<IDataContextOwner>());
    }
    else
    {
      context = context.InstanceContext;
    }

    return new DataContext(context, this, _slotCount);
  }

  internal void SetReturnValue(DataContext context, object value)
  {
    // Void methods have no return variable, so this call does nothing for them.
    ReturnValue?.SetValue(context, value);
  }

  public void SetIsExtension()
  {
    _isExtension = true;
    // Registers the declaring type in the type system's extension list.
    this.TypeSystem().Extensions.Add(Parent as TypeInfo);
  }

  public override object Invoke(object instance, object[] args)
  {
    if (IsStatic && !IsLocalFunction)
    {
      // Any instance passed in is replaced by the type's static context.
      instance = (Parent as ScriptTypeInfo).StaticContext.GetDataContext();
    }
      
    var context = CreateContext(instance as DataContext);
    var byRefParams = SetParameters(context, args, true);

    Body?.Execute(context);

    if (byRefParams)
    {
      CopyOutParameters(context, args);
    }

    return ReturnValue?.GetValue(context);
  }

  public override object Invoke(object instance, DataContext callingContext, Expression[] args)
  {
    if (IsStatic && !IsLocalFunction)
    {
      instance = (Parent as ScriptTypeInfo).StaticContext.GetDataContext();
    }

    var context = CreateContext(instance as DataContext);
    var byRefParams = SetParameters(context, callingContext, args, true);

    Body?.Execute(context);

    if (byRefParams)
    {
      CopyOutParameters(context, callingContext, args);
    }

    return ReturnValue?.GetValue(context);
  }

  internal override bool Match(SearchFlags flags)
  {
    // By default pure local functions are not members of the scope of their own type.
    // They are only available inside the method that defines them.
    if ((flags & SearchFlags.MethodLocalItem) != 0 && IsLocalFunction)
    {
      // A local function matches method-local searches. Every other search falls back to base
      // matching.
      return true;
    }

    return base.Match(flags);
  }

  public ScriptMethodInfo(RuntimeObject parent, string name, TypeInfo returnType, Modifiers modifiers, bool isLocalFunction)
      : base(parent)
  {
    _variables = new List<Variable>();
    _slotCount = 0;
    Name = name;
    ReturnType = returnType;
    // Uses the enclosing type found by walking up from the parent, not the parent itself.
    DeclaringType = this.FindEnclosingType();
    Modifiers = modifiers;
    IsLocalFunction = isLocalFunction;

    if (!returnType.IsVoid)
    {
      // Without this variable, Invoke returns null.
      ReturnValue = new Variable(this, "_return_value_", returnType);
    }

    this.AddToScope();
  }

  /// <summary>
  /// Converts a .NET return type through ToType. By default the method is public and not a local
  /// function.
  /// </summary>
  public ScriptMethodInfo(RuntimeObject parent, string name, Type returnType,
      Modifiers modifiers = Modifiers.Public, bool isLocalFunction = false) :
      this(parent, name, parent.ToType(returnType), modifiers, isLocalFunction)
  {
  }
}

/*
 * Runs a script constructor. Each call creates a new DataContext sized by the slots allocated
 * through AddSlot, binds the arguments, links the context to a parent, runs Body and copies back
 * by-ref arguments. Static constructors use the type's static context as the parent. Instance
 * constructors build an instance chain: they start from the Initializer result or from the base
 * type's CreateInstance, and add this type's instance context on top when it is needed. The
 * constructed object returned is the method context's parent.
 */
using FastScript.Runtime.Expressions;

namespace FastScript.Runtime.Types;

public class ScriptConstructorInfo : ConstructorInfo, INameScope, IDataContextOwner
{
  private int _slotCount;
  private ScriptTypeInfo _type;
  private bool _optimized;

  public ConstructorCallExpression Initializer { get; set; }
  public override string Name => ".ctor";
  public Statement Body { get; set; }

  public override TypeInfo DeclaringType { get; }
  public override TypeInfo ReturnType { get; }
  public override Modifiers Modifiers { get; }

  /// <summary>
  /// Each parameter or local registered on the constructor takes the next index, and the final
  /// count sizes every method context.
  /// </summary>
  int IDataContextOwner.AddSlot(RuntimeObject obj)
  {
    return _slotCount++;
  }

  private DataContext CreateMethodContext()
  {
    return new DataContext(null, this, _slotCount);
  }

  private void InitStatic(DataContext methodContext)
  {
    methodContext.SetParent(_type.StaticContext.GetDataContext());
  }

  private void InitInstance(DataContext methodContext)
  {
    // Fetched before any instance work, with the result discarded, so the static context is
    // obtained first.
    _type.StaticContext.GetDataContext();

    var baseType = _type.BaseType as ScriptTypeInfo;

    // Set only here, so the first instance call always takes the full path. Later calls take the
    // shortcut only when the base type is the root type and there is no initializer.
    _optimized = baseType.BaseType == null && Initializer == null;

    var superContext = Initializer != null ? Initializer.GetValue(methodContext) as DataContext : 
      baseType.CreateInstance();

    // A context already owned by this type, such as one returned by a this(...) initializer, is
    // reused. Otherwise a new instance context of this type is layered over the base one.
    if (superContext == null || superContext.Owner != _type)
    {
      var instanceContext = _type.InstanceContext.GetDataContext();
      instanceContext.SetParent(superContext);
      superContext = instanceContext;
    }

    methodContext.SetParent(superContext);
  }

  public override object Invoke(object[] args)
  {
    var methodContext = CreateMethodContext();
    var byRefParams = SetParameters(methodContext, args, true);

    if (IsStatic)
    {
      InitStatic(methodContext);
    }
    else if (_optimized)
    {
      // We can use the static id and share the static data context
      methodContext.SetParent(_type.InstanceContext.GetDataContext());
    }
    else
    {
      InitInstance(methodContext);
    }

    Body?.Execute(methodContext);

    if (byRefParams)
    {
      CopyOutParameters(methodContext, args);
    }

    // For instance constructors this is the instance context built above. For static constructors
    // it is the static context.
    return methodContext.Parent;
  }

  public override object Invoke(DataContext callingContext, Expression[] args)
  {
    var methodContext = CreateMethodContext();
    var byRefParams = SetParameters(methodContext, callingContext, args, true);

    if (IsStatic)
    {
      InitStatic(methodContext);
    }
    else if (_optimized)
    {
      // We can use the static id and share the static data context
      methodContext.SetParent(_type.InstanceContext.GetDataContext());
    }
    else
    {
      InitInstance(methodContext);
    }

    Body?.Execute(methodContext);

    if (byRefParams)
    {
      CopyOutParameters(methodContext, callingContext, args);
    }

    return methodContext.Parent;
  }

  public ScriptConstructorInfo(TypeInfo parent, Modifiers modifiers) : base(parent)
  {
    _slotCount = 0;
    _type = parent as ScriptTypeInfo;
    ReturnType = parent;
    DeclaringType = parent;
    Modifiers = modifiers;

    this.AddToScope();
  }
}

/*
 * Base for methods built in code rather than taken from reflection. Each instance stores a name
 * and return type and fills its parameters from either bare types or ready Parameter objects. The
 * private constructor registers the method in scope through AddToScope. Generic use is disabled:
 * there are no generic arguments, and MakeGenericMethod gives null. As a data context owner, it
 * hands out increasing slot indexes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace FastScript.Runtime.Types
{
  public abstract class CustomMethod : MethodInfo, IDataContextOwner
  {
    private int _slotCount;

    public override TypeInfo ReturnType { get; }

    public override bool IsGenericMethodDefinition => false;

    public override string Name { get; }

    public override TypeInfo DeclaringType => this.Parent as TypeInfo;

    public override TypeInfo[] GetGenericArguments()
    {
      return Array.Empty<TypeInfo>();
    }

    public override MethodInfo MakeGenericMethod(TypeInfo[] arguments)
    {
      return null;
    }

    /// <summary>
    /// Slots are numbered 0, 1, 2 in call order; the object passed in is not stored.
    /// </summary>
    public int AddSlot(RuntimeObject obj)
    {
      return _slotCount++;
    }

    private CustomMethod(RuntimeObject parent, string name, TypeInfo returnType) : base(parent)
    {
      _slotCount = 0;

      this.Name = name;
      this.ReturnType = returnType;

      this.AddToScope();
    }

    public CustomMethod(RuntimeObject parent, string name, TypeInfo returnType, TypeInfo[] paramTypes) : this(parent, name, returnType)
    {
      if (paramTypes != null)
      {
        // Parameters built from bare types get an empty name and no modifier.
        foreach (var t in paramTypes)
          this.Parameters.Add(new Parameter(this, "", t, false, ParameterModifier.None, false, null));
      }
    }

    public CustomMethod(RuntimeObject parent, string name, Type returnType, TypeInfo[] paramTypes) :
      this(parent, name, parent.ToType(returnType), paramTypes)
    {
    }

    public CustomMethod(RuntimeObject parent, string name, TypeInfo returnType, Parameter[] parameters) : this(parent, name, returnType)
    {
      if (parameters != null)
        this.Parameters.AddRange(parameters);
    }
  }
}

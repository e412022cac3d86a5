/*
 * Keeps an ordered list of instance and method pairs and calls them in order. Invoke returns the
 * last result, or null when the list is empty. Add appends another delegate's entries. Remove
 * deletes, for each entry of the argument, one matching entry.
 */
using System.Collections.Generic;

namespace FastScript.Runtime.Types;

// Implements a "MulticastDelegate"
public class ScriptDelegate : RuntimeObject
{
  private class InvocationInfo
  {
    public object Instance;
    public MethodInfo Method;

    public bool IsEqual(InvocationInfo other)
    {
      // Both instance and method are compared by reference.
      return other.Instance == Instance && other.Method == Method;
    }
  }

  private readonly List<InvocationInfo> _invocationList;

  public int Count => _invocationList.Count;

  // The same as Combine()
  public void Add(ScriptDelegate d)
  {
    if (d == null)
    {
      return;
    }

    _invocationList.AddRange(d._invocationList);
  }

  public void Remove(ScriptDelegate d)
  {
    if (d == null)
    {
      return;
    }

    // Iterates a copy so that removing a delegate from itself still works.
    foreach (var e in d._invocationList.ToArray())
    {
      for (var i = _invocationList.Count - 1; i >= 0; i--)
      {
        if (e.IsEqual(_invocationList[i]))
        {
          _invocationList.RemoveAt(i);
          // Removes only the latest matching occurrence. For example, removing A from [A, B, A]
          // leaves [A, B].
          break;
        }
      }
    }
  }

  public object Invoke(object[] args)
  {
    object r = null;

    foreach (var mi in _invocationList)
    {
      r = mi.Method.Invoke(mi.Instance, args);
    }

    return r;
  }

  public object Invoke(DataContext callingContext, Expression[] args)
  {
    object r = null;

    foreach (var mi in _invocationList)
    {
      r = mi.Method.Invoke(mi.Instance, callingContext, args);
    }

    return r;
  }

  public ScriptDelegate(RuntimeObject parent) : base(parent)
  {
    _invocationList = [];
  }

  /// <summary>
  /// The target method doubles as the runtime parent of the delegate.
  /// </summary>
  public ScriptDelegate(object instance, MethodInfo method) : this((RuntimeObject)method)
  {
    _invocationList.Add(new InvocationInfo { Instance = instance, Method = method });
  }

  /// <summary>
  /// Copies the entries into a new list, so later Add or Remove calls on either delegate do not
  /// affect the other.
  /// </summary>
  public ScriptDelegate(ScriptDelegate d) : this((RuntimeObject)d)
  {
    Add(d);
  }
}

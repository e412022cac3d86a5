/*
 * Holds a script constant whose value is computed lazily from Initializer on the first read and
 * then cached. The initializer is evaluated with a null context, and every write throws. Init
 * detects a constant that depends on itself: re-entering it while initializing throws
 * StackOverflowException.
 */
using System;
using FastScript.Runtime.Utils;

namespace FastScript.Runtime.Types;

public class ScriptConstFieldInfo : ScriptFieldBase
{
  private object _value;
  private bool _isInitializing;
  private bool _isInitialized;

  public override bool IsConstant => true;

  public override bool IsReadonly(RuntimeObject caller)
  {
    return true;
  }

  public void Init()
  {
    if (_isInitialized)
    {
      return;
    }

    if (_isInitializing)
    {
      throw new StackOverflowException();
    }

    _isInitializing = true;

    // We cannot use the data context technique for this type
    try
    {
      // A missing initializer makes the constant null. If evaluation throws, the field stays
      // uninitialized and the flag is reset.
      _value = Initializer?.GetValue(null);
      _isInitialized = true;
    }
    finally
    {
      _isInitializing = false;
    }
  }

  public override object GetValue(object instance)
  {
    if (!_isInitialized)
    {
      Init();
    }

    return _value;
  }

  public override void SetValue(object instance, object value)
  {
    throw new Exception("The object is readonly");
  }

  /// <summary>
  /// Static is always added to the modifiers.
  /// </summary>
  public ScriptConstFieldInfo(RuntimeObject parent, string name, TypeInfo type, Modifiers modifiers) :
    base(parent, name, type, modifiers | Modifiers.Static)
  {
    this.AddToScope();
  }
}

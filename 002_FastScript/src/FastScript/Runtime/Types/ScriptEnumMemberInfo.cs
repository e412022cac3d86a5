/*
 * Holds a constant enum member whose value Init computes once. The value comes from the
 * Initializer, or else from the value passed in. It is range-checked against the enum's type code
 * and cast to it. GetValue calls Init(null) on the first read, writes throw, and re-entrant
 * initialization throws StackOverflowException.
 */
using System;
using FastScript.Runtime.Utils;

namespace FastScript.Runtime.Types;

public class ScriptEnumMemberInfo : ScriptFieldBase
{
  private object _value;
  private bool _isInitializing;
  private bool _isInitialized;

  public override bool IsConstant => true;

  public override bool IsReadonly(RuntimeObject caller)
  {
    return true;
  }

  /// <summary>
  /// Once initialized, later calls return the cached value and ignore the argument.
  /// </summary>
  public object Init(object value)
  {
    if (_isInitialized)
    {
      return _value;
    }

    if (_isInitializing)
    {
      throw new StackOverflowException();
    }

    _isInitializing = true;
    try
    {
      // The Initializer takes precedence over the passed value. If both give null, the null check
      // below throws.
      _value = Initializer?.GetValue(null) ?? value;

      if (_value == null)
      {
        throw new StackOverflowException();
      }

      var typeCode = this.ToType(_value.GetType()).TypeCode;
      var enumTypeCode = Type.NullableTypeCodeOrEnum;

      // A numeric value that does not fit the enum's type code throws ArgumentOutOfRangeException
      // instead of being truncated by the cast.
      if (!ConstHelper.NumericValueFitsIn(_value, enumTypeCode))
      {
        throw new ArgumentOutOfRangeException();
      }

      _value = OpHelper.ExplicitCast(enumTypeCode, typeCode, _value);
      _isInitialized = true;
    }
    finally
    {
      _isInitializing = false;
    }

    return _value;
  }

  public override object GetValue(object instance)
  {
    if (!_isInitialized)
    {
      Init(null);
    }

    return _value;
  }

  public override void SetValue(object instance, object value)
  {
    throw new Exception("The object is readonly");
  }

  public ScriptEnumMemberInfo(RuntimeObject parent, string name) :
    base(parent, name, parent as TypeInfo, Modifiers.Public | Modifiers.Static)
  {
    this.AddToScope();
  }
}

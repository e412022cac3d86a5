/*
 * One case label of a switch. InitValue evaluates the label expression once with a null context
 * and converts the constant to the type code of the parent switch's expression, enums included.
 * Match compares a runtime value with that stored constant, and Execute runs the attached
 * statement. InitValue has to run before Match, otherwise Value is still null.
 */
using System;
using FastScript.Runtime.Utils;
using FastScript.Runtime.Types;

namespace FastScript.Runtime.Statements
{
  public class CaseStatement : Statement
  {
    public object Value { get; private set; }

    public Expression Expression { get; set; }

    public Statement Statement { get; set; }

    public override State Execute(DataContext context)
    {
      return Execute(Statement, context);
    }

    public bool Match(object value)
    {
      // Object.Equals accepts null on either side, so a null switch value matches only a case
      // whose Value is null.
      return Object.Equals(value, Value);
    }

    public void InitValue()
    {
      Value = Expression.GetValue(null);
      var switchStatement = Parent as SwitchStatement;
      var exactType = switchStatement?.Expression?.Type;
      if (exactType != null)
        Value = OpHelper.ExplicitCast(exactType.NullableTypeCodeOrEnum, Expression.Type.TypeCode, Value);
      Value = EnumOpHelper.ToEnumValue(exactType, Value);
    }

    public CaseStatement(RuntimeObject parent) :
      base(parent)
    {

    }
  }
}

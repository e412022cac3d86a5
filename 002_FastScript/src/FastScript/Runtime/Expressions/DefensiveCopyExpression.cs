/*
 * Passes the inner expression's value through TypeHelper.DefensiveCopyStruct on every read. It
 * reports itself readonly for any caller and never constant, and it does not override SetValue.
 * The wrapped expression serves as its parent.
 */
#region Using Directives

using FastScript.Runtime.Utils;

#endregion

namespace FastScript.Runtime.Expressions
{
    public class DefensiveCopyExpression: Expression
    {
        public Expression Expression { get; }

        public override Types.TypeInfo Type
        {
            get
            {
                return Expression.Type;
            }
        }

        public override bool IsConstant
        {
            get
            {
                return false;
            }
        }

        public override bool IsReadonly(RuntimeObject caller)
        {
            return true;
        }

        public override object GetValue(DataContext context)
        {
            return TypeHelper.DefensiveCopyStruct(Expression.GetValue(context));
        }

        public DefensiveCopyExpression(Expression expression) : base(expression)
        {
            Expression = expression;
        }
    }
}

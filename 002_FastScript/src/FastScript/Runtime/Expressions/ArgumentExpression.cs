/*
 * Wraps an argument passed to a call together with its ParameterModifier. Its type, constancy,
 * readonly checks, reads and writes all go unchanged to the wrapped expression, so it behaves like
 * the argument itself.
 */
namespace FastScript.Runtime.Expressions
{
    public class ArgumentExpression: Expression
    {
        public ParameterModifier Modifier { get; }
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
                return Expression.IsConstant;
            }
        }

        public override bool IsReadonly(RuntimeObject caller)
        {
            return Expression.IsReadonly(caller);
        }

        public override object GetValue(DataContext context)
        {
            return Expression.GetValue(context);
        }

        public override void SetValue(DataContext context, object value)
        {
            Expression.SetValue(context, value);
        }

        public ArgumentExpression(Expression expression, ParameterModifier modifier) : 
            base(expression)
            {
                Modifier = modifier;
                Expression = expression;
                // Takes the source position from the wrapped expression's node so that errors
                // point at the argument itself.
                SetPos(expression.Node);
            }
    }
}

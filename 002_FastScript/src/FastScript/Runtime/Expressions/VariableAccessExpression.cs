/*
 * Exposes a Variable as an expression and forwards type, readonly checks, reads and writes to it;
 * the variable also serves as this expression's parent.
 */
#region Using Directives

using System.Diagnostics.CodeAnalysis;
using FastScript.Runtime.Types;

#endregion

namespace FastScript.Runtime.Expressions
{
    public class VariableAccessExpression: Expression
    {
        public Variable Variable { get; }

        public override Types.TypeInfo Type
        {
            get
            {
                return Variable.Type;
            }
        }

        public override bool IsReadonly(RuntimeObject caller)
        {
            return Variable.IsReadonly(caller);
        }

        public override object GetValue(DataContext context)
        {
            // ParameterizedMemberAccessExpression.Optimize replaces this wrapper with the Variable
            // itself in argument lists, so the behavior here must match the Variable's.
            return Variable.GetValue(context);
        }

        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        public override void SetValue(DataContext context, object value)
        {
            Variable.SetValue(context, value);
        }

        public VariableAccessExpression(Variable variable) : base(variable)
        {
            Variable = variable;
        }
    }
}

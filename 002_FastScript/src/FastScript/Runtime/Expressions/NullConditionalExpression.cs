/*
 * Base for accesses that may use the ?. operator. It holds the target Expression and adjusts
 * result types for that operator.
 */
#region Using Directives


using FastScript.Runtime.Types;

#endregion

namespace FastScript.Runtime.Expressions
{
    public abstract class NullConditionalExpression: Expression
    {
        public Expression Expression { get; set; }
        public bool HasNullConditionalOperator { get; }

        protected TypeInfo GetType(TypeInfo type)
        {
            if (!HasNullConditionalOperator)
            {
                return type;
            }

            // Under ?. a result type becomes nullable, so an int member read yields int?; when
            // MakeNullableType returns null the type is kept.
            return NullableHelper.MakeNullableType(type) ?? type;
        }
        
        public NullConditionalExpression(RuntimeObject parent, bool hasNullConditionalOperator) : base(parent)
        {
            HasNullConditionalOperator = hasNullConditionalOperator;
        }
    }
}

/*
 * Base for member accesses that supplies the object a member is read from: the target expression's
 * value, or the DataContext itself when no target is given.
 */
#region Using Directives


#endregion

namespace FastScript.Runtime.Expressions
{
    public abstract class MemberAccessExpression: NullConditionalExpression
    {
        protected object GetParentValue(DataContext context)
        {
            return (Expression != null) ? Expression.GetValue(context) : context;
        }

        public MemberAccessExpression(RuntimeObject parent, bool hasNullConditionalOperator) : base(parent, hasNullConditionalOperator)
        {
        }
    }
}

/*
 * Evaluates like ThisExpression to the context's instance and differs only in the type given at
 * construction.
 */
#region Using Directives

using FastScript.Runtime.Types;

#endregion

namespace FastScript.Runtime.Expressions
{
    public class BaseExpression: ThisExpression
    {
        public BaseExpression(RuntimeObject parent, TypeInfo type) : base(parent, type)
        {
        }
    }
}

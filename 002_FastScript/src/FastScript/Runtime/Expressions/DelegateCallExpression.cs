/*
 * Invokes a script delegate held by the parent value. The return type and parameters come from the
 * delegate signature and are fixed at construction.
 */
#region Using Directives

using FastScript.Runtime.Types;

#endregion

namespace FastScript.Runtime.Expressions
{
    public class DelegateCallExpression: ParameterizedMemberAccessExpression
    {
        public DelegateInfo Delegate { get; }
        public override TypeInfo Type { get; }

        public override Parameter[] Parameters { get; }

        public override object GetValue(DataContext context)
        {
            // A value that is not a ScriptDelegate also becomes null here, so under ?. that case
            // returns null too.
            var d = GetParentValue(context) as ScriptDelegate;
            if (HasNullConditionalOperator && d == null)
            {
                return null;
            }

            return d.Invoke(context, Arguments);
        }

        public DelegateCallExpression(RuntimeObject parent, DelegateInfo d, bool hasNullConditionalOperator) : base(parent, hasNullConditionalOperator)
        {
            Delegate = d;
            Type = GetType(d.ReturnType);
            Parameters = d.Parameters;
        }
    }
}

/*
 * Evaluates to the current instance held by the DataContext, typed with the type it was
 * constructed with; that type is not checked against the instance.
 */
#region Using Directives

using System;

using FastScript.Runtime.Types;

#endregion

namespace FastScript.Runtime.Expressions
{
    public class ThisExpression: Expression
    {
        public override TypeInfo Type { get; }

        public override object GetValue(DataContext context)
        {
            return context.InstanceContext;
        }

        public ThisExpression(RuntimeObject parent, TypeInfo type) : base(parent)
        {
            Type = type;
        }
    }
}

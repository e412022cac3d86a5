/*
 * Refers to an event of the parent value. Evaluation returns the object that owns the event, not
 * any event data, and the expression is typed void and writable.
 */
#region Using Directives

using System;

using FastScript.Runtime.Types;

#endregion

namespace FastScript.Runtime.Expressions
{
    public class EventAccessExpression: MemberAccessExpression
    {
        public EventInfo Event { get; }
        public override TypeInfo Type { get; }

        public override bool IsReadonly(RuntimeObject caller)
        {
            return false;
        }

        public override object GetValue(DataContext context)
        {
            return GetParentValue(context);
        }

        public EventAccessExpression(RuntimeObject parent, EventInfo ev, bool hasNullConditionalOperator) : base(
          parent, hasNullConditionalOperator)
        {
            Event = ev;
            Type = RuntimeMixins.ToType(this, typeof(void));
        }
    }
}

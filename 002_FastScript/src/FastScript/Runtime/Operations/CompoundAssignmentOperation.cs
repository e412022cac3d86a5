/*
 * Evaluates compound assignments such as x += y. The inherited binary operation computes Left op
 * Right, an optional cached implicit cast converts the value to Result's type, and the value is
 * written through Result. Event targets are handled separately by adding or removing a delegate
 * handler. Left and Result must be set before CreateImplicitCast is called, and Result must be set
 * before evaluation.
 */
using FastScript.Runtime.Expressions;
using FastScript.Runtime.Types;
using FastScript.Runtime.Utils;

namespace FastScript.Runtime.Operations
{
    public class CompoundAssignmentOperation : BinaryOperation
    {
        private ImplicitCastOp _implicitCast;

        public Expression Result { get; set; }

        public override object GetValue(DataContext context)
        {
            if (Left is EventAccessExpression eventExpr)
            {
                // Only + and - with a delegate on the right change the event; any other
                // combination does nothing. The event path always returns null.
                if (Right.Type is DelegateInfo)
                {
                    var owner = eventExpr.GetValue(context);
                    var d = Right.GetValue(context) as ScriptDelegate;
                    if (Op == BinaryOp.Addition)
                        eventExpr.Event.AddHandler(owner, d);
                    else if (Op == BinaryOp.Subtract)
                        eventExpr.Event.RemoveHandler(owner, d);
                }

                return null;
            }

            var value = base.GetValue(context);
            // When no cast has been created, the computed value is stored unchanged.
            if (_implicitCast != null)
                value = _implicitCast.GetValue(value);

            Result.SetValue(context, value);
            return value;
        }

        public void CreateImplicitCast()
        {
            // The first call wins; later calls keep the existing cast.
            _implicitCast ??= new ImplicitCastOp(Left.Type, Result.Type);
        }

        /// <summary>
        /// Initializes an instance of the <see cref="CompoundAssignmentOperation" /> class.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        /// <param name="op">
        /// The operation.
        /// </param>
        public CompoundAssignmentOperation(RuntimeObject parent, BinaryOp op)
            : base(parent, op)
        {
        }
    }
}

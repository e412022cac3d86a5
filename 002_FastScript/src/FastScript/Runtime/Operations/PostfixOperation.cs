/*
 * Implements postfix modification such as x++: the operand is read, the operator's result is
 * written back, and the earlier value is returned.
 */
#region Using Directives

using FastScript.Runtime.Utils;

#endregion

namespace FastScript.Runtime.Operations
{
    public class PostfixOperation: UnaryModifyOperation
    {
        public override object GetValue(DataContext context)
        {
            // Store the new value but return the previous one
            object previous = Operand.GetValue(context);
            Operand.SetValue(context, base.GetValue(context));
            return previous;
        }

        public PostfixOperation(RuntimeObject parent, UnaryOp op) : base(parent, op)
        {
        }
    }
}

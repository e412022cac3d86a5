/*
 * Implements prefix modification such as ++x: the operator's result is written back to the operand
 * and also returned as the expression's value.
 */
#region Using Directives

using FastScript.Runtime.Utils;

#endregion

namespace FastScript.Runtime.Operations
{
    public class PrefixOperation: UnaryModifyOperation
    {
        public override object GetValue(DataContext context)
        {
            // Store the new value and return it
            object result = base.GetValue(context);
            Operand.SetValue(context, result);
            return result;
        }

        public PrefixOperation(RuntimeObject parent, UnaryOp op) : base(parent, op)
        {
        }
    }
}

/*
 * Common base for prefix and postfix operations, which write the unary result back into their
 * operand.
 */
#region Using Directives

using FastScript.Runtime.Types;
using FastScript.Runtime.Utils;

#endregion

namespace FastScript.Runtime.Operations
{
    public abstract class UnaryModifyOperation: UnaryOperation
    {
        public UnaryModifyOperation(RuntimeObject parent, UnaryOp op) : base(parent, op)
        {
        }
    }
}

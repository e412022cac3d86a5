/*
 * Base for one-operand expressions. It holds the operand and links the operand back to this node
 * as its ParentExpression each time one is assigned.
 */
#region Using Directives

using System;

using FastScript.Runtime.Types;

#endregion

namespace FastScript.Runtime.Operations
{
    public abstract class UnaryOperationBase: Expression
    {
        private Expression _operand;

        public Expression Operand
        {
            get
            {
                return _operand;
            }

            set
            {
                if (value == null)
                {
                    // A null operand is rejected, so a set operand is never null; before any
                    // operand is set, IsConstant reports false.
                    throw new ArgumentNullException(nameof(value));
                }

                _operand = value;
                _operand.ParentExpression = this;
            }
        }

        public override bool IsConstant
        {
            get
            {
                return Operand?.IsConstant ?? false;
            }
        }

        public UnaryOperationBase(RuntimeObject parent) : base(parent)
        {
        }
    }
}

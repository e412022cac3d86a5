/*
 * Base for operator nodes with two operand expressions. Assigning an operand links it back to this
 * node as its parent expression, and the node counts as constant only when both operands are set
 * and both are constant.
 */
using System;
namespace FastScript.Runtime.Operations
{
    public abstract class BinaryOperationBase : Expression
    {
        private Expression _left;
        private Expression _right;

        public Expression Left
        {
            get => _left;
            set
            {
                // Null is rejected, so once an operand is set it can only be replaced, never
                // removed.
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                _left = value;
                _left.ParentExpression = this;
            }
        }

        public Expression Right
        {
            get => _right;
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                _right = value;
                _right.ParentExpression = this;
            }
        }

        public override bool IsConstant => Left != null && Right != null && Left.IsConstant && Right.IsConstant;

        /// <summary>
        /// Initializes an instance of the <see cref="BinaryOperationBase" /> class.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        public BinaryOperationBase(RuntimeObject parent)
            : base(parent)
        {
        }
    }
}

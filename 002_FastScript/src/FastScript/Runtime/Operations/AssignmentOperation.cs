using System;
namespace FastScript.Runtime.Operations
{
    public class AssignmentOperation : AssignmentOperationBase
    {
        public override object GetValue(DataContext context)
        {
            if (Left == null)
                throw new ArgumentNullException(nameof(Left));

            if (Right == null)
                throw new ArgumentNullException(nameof(Right));

            // The right side is evaluated before the left side is written. The value returned is
            // this evaluated value, which lets chained assignments pass it on.
            object value = Right.GetValue(context);
            Left.SetValue(context, value);

            return value;
        }

        /// <summary>
        /// Initializes an instance of the <see cref="AssignmentOperation" /> class.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        public AssignmentOperation(RuntimeObject parent)
            : base(parent)
        {
        }
    }

    public abstract class AssignmentOperationBase : BinaryOperationBase
    {
        /// <summary>
        /// An assignment takes the left operand's type. It is never constant, because evaluating it
        /// writes a value.
        /// </summary>
        public override Types.TypeInfo Type => Left.Type;
        public override bool IsConstant => false;

        /// <summary>
        /// Initializes an instance of the <see cref="AssignmentOperationBase" /> class.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        public AssignmentOperationBase(RuntimeObject parent)
            : base(parent)
        {
        }
    }
}

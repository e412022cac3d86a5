/*
 * Evaluates x ??= y. Left is read once, and Right is evaluated, stored into Left and returned only
 * when Left is null. Otherwise Left's value is returned and Right never runs.
 */
using System;
namespace FastScript.Runtime.Operations
{
    public class NullCoalescingAssignmentOperation : AssignmentOperationBase
    {
        public override object GetValue(DataContext context)
        {
            if (Left == null)
                throw new ArgumentNullException(nameof(Left));

            if (Right == null)
                throw new ArgumentNullException(nameof(Right));

            object value = Left.GetValue(context);
            if (value is null)
            {
                value = Right.GetValue(context);
                // A null result from Right is still stored.
                Left.SetValue(context, value);
            }

            return value;
        }

        /// <summary>
        /// Initializes an instance of the <see cref="NullCoalescingAssignmentOperation" /> class.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        public NullCoalescingAssignmentOperation(RuntimeObject parent)
            : base(parent)
        {
        }
    }
}

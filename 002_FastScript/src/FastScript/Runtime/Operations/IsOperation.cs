using FastScript.Runtime.Types;

namespace FastScript.Runtime.Operations
{
    public class IsOperation : UnaryOperationBase
    {
        public TypeInfo IsType { get; }

        public Variable Variable { get; set; }

        public override TypeInfo Type { get; }

        public override object GetValue(DataContext context)
        {
            var value = Operand.GetValue(context);
            // A match hands the operand to Variable and a miss hands it null, so the variable
            // never keeps a value from an earlier evaluation.
            var isType = IsType.IsInstanceOfType(value);
            Variable?.SetValue(context, isType ? value : null);
            return isType;
        }

        /// <summary>
        /// Initializes an instance of the <see cref="IsOperation" /> class.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        /// <param name="isType">
        /// The cast type.
        /// </param>
        public IsOperation(RuntimeObject parent, TypeInfo isType)
            : base(parent)
        {
            IsType = isType;
            // The result is always bool, whatever IsType is.
            Type = this.ToType(typeof(bool));
        }
    }
}

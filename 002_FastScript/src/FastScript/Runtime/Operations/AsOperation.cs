using System;
using FastScript.Runtime.Types;

namespace FastScript.Runtime.Operations
{
    public class AsOperation : UnaryOperationBase
    {
        public TypeInfo AsType { get; }

        /// <summary>
        /// The result is typed as the target type, regardless of the operand's type.
        /// </summary>
        public override TypeInfo Type => AsType;

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        /// <returns>
        /// The value.
        /// </returns>
        public override object GetValue(DataContext context)
        {
            // Operand is assigned after construction, so it is checked on each evaluation.
            if (Operand == null)
                throw new ArgumentNullException(nameof(Operand));

            var value = Operand.GetValue(context);
            // Like C# "as": a failed type check yields null instead of throwing.
            return AsType.IsInstanceOfType(value) ? value : null;
        }

        /// <summary>
        /// Initializes an instance of the <see cref="AsOperation" /> class.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        /// <param name="asType">
        /// The cast type.
        /// </param>
        public AsOperation(RuntimeObject parent, TypeInfo asType)
            : base(parent)
        {
            if (asType == null)
                throw new ArgumentNullException(nameof(asType));
            AsType = asType;
        }
    }
}

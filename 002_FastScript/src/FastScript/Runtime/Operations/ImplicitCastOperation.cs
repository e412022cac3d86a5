using System;
using FastScript.Runtime.Types;
using FastScript.Runtime.Utils;

namespace FastScript.Runtime.Operations
{
    public class ImplicitCastOperation : UnaryOperationBase
    {
        private ImplicitCastOp _implicitCastOp;

        public TypeInfo CastType { get; }

        public override TypeInfo Type => CastType;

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
            if (Operand == null)
                throw new ArgumentNullException(nameof(Operand));

            // Built on the first evaluation and reused after that, so Operand.Type is read once. A
            // later change of Operand does not refresh it.
            _implicitCastOp ??= new ImplicitCastOp(Operand.Type, CastType);
            var result = _implicitCastOp.GetValue(Operand.GetValue(context));
            // The result goes through EnumOpHelper.ToEnumValue with CastType, the same as in
            // explicit casts.
            return EnumOpHelper.ToEnumValue(CastType, result);
        }

        /// <summary>
        /// Initializes an instance of the <see cref="ImplicitCastOperation" /> class.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        /// <param name="castType">
        /// The cast type.
        /// </param>
        public ImplicitCastOperation(RuntimeObject parent, TypeInfo castType)
            : base(parent)
        {
            if (castType == null)
                throw new ArgumentNullException(nameof(castType));

            CastType = castType;
        }
    }
}

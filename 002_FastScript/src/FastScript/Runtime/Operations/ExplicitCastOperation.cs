/*
 * Evaluates an explicit cast (T)x in the script. Init must run before evaluation. It prefers a
 * user-defined explicit conversion method, then an implicit one, and otherwise accepts the cast
 * only if built-in explicit assignability allows it, caching the operand's type code and nullable
 * flags. GetValue either invokes the found method or converts by type codes through OpHelper, then
 * passes the result through EnumOpHelper.ToEnumValue for the cast type.
 */
using System;
using FastScript.Runtime.Types;
using FastScript.Runtime.Utils;

namespace FastScript.Runtime.Operations
{
    public class ExplicitCastOperation : UnaryOperationBase
    {
        private readonly TypeCode _castTypeCode;
        private TypeCode _typeCode;
        private MethodInfo _opMethod;
        private bool _isNullableToNullable;
        private bool _isNullableToNonNullableValue;

        public TypeInfo CastType { get; }

        /// <summary>
        /// When a conversion method is used, the node's type is that method's return type, which
        /// can differ from CastType.
        /// </summary>
        public override TypeInfo Type => _opMethod != null ? _opMethod.ReturnType : CastType;

        public override object GetValue(DataContext context)
        {
            var value = Operand.GetValue(context);
            if (_opMethod != null)
                return _opMethod.Invoke(null, new[] { value });

            // Null handling: nullable to nullable gives null, and nullable to a non-nullable value
            // type throws InvalidOperationException. Any other null goes on to the type-code
            // conversion.
            if (value == null)
            {
                if (_isNullableToNullable)
                {
                    return null;
                }
                if (_isNullableToNonNullableValue)
                {
                    throw new InvalidOperationException(NullableHelper.SNullableMustHaveValue);
                }
            }

            var result = OpHelper.ExplicitCast(_castTypeCode, _typeCode, value);
            return EnumOpHelper.ToEnumValue(CastType, result);
        }

        private bool InitOpMethod()
        {
            // The explicit operator is looked up first, so it takes precedence over an implicit
            // one between the same types.
            _opMethod = OpBinder.GetExplicitConversionMethod(Operand.Type, CastType);
            if (_opMethod == null)
                _opMethod = OpBinder.GetImplicitConversionMethod(Operand.Type, CastType);

            return _opMethod != null;
        }

        public bool Init()
        {
            // Returns false when there is neither a conversion method nor a built-in explicit
            // conversion; the cached fields are then left unset.
            if (!InitOpMethod() && !TypeHelper.IsExplicitlyAssignableFrom(CastType, Operand.Type))
                return false;

            _typeCode = Operand.Type.NullableTypeCodeOrEnum;
            _isNullableToNullable = CastType.IsNullable && Operand.Type.IsNullable;
            _isNullableToNonNullableValue = !CastType.IsNullable && CastType.IsValueType && Operand.Type.IsNullable;
            return true;
        }

        /// <summary>
        /// Initializes an instance of the <see cref="ExplicitCastOperation" /> class.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        /// <param name="castType">
        /// The cast type.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// </exception>
        public ExplicitCastOperation(RuntimeObject parent, TypeInfo castType)
            : base(parent)
        {
            CastType = castType ?? throw new ArgumentNullException(nameof(castType));
            // Fixed at construction from the target type; the source type code is filled in by
            // Init.
            _castTypeCode = castType.NullableTypeCodeOrEnum;
        }
    }
}

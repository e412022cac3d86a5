using System;
using FastScript.Runtime.Types;
using FastScript.Runtime.Utils;

namespace FastScript.Runtime.Operations
{
    /* Helper class that caches casting method or type codes during instantiation;
     * Allows casting an object with minimal overhead by re-using all method and type lookups */
    internal class ImplicitCastOp
    {
        private readonly TypeCode _sourceTypeCode;
        private readonly TypeCode _targetTypeCode;
        private readonly MethodInfo _opMethod;

        public object GetValue(object value)
        {
            // An operator method is called even for null. Without one, null passes through
            // unconverted.
            if (_opMethod != null)
                return _opMethod.Invoke(null, new[] { value });

            if (value == null)
                return null;

            // Built-in conversions reuse the explicit cast helper with the cached codes, target
            // first.
            return OpHelper.ExplicitCast(_targetTypeCode, _sourceTypeCode, value);
        }

        /// <summary>
        /// All lookups happen here, so GetValue does none.
        /// </summary>
        public ImplicitCastOp(TypeInfo sourceType, TypeInfo targetType)
        {
            _sourceTypeCode = sourceType.NullableTypeCodeOrEnum;
            _targetTypeCode = targetType.NullableTypeCodeOrEnum;
            _opMethod = OpBinder.GetImplicitConversionMethod(sourceType, targetType);
        }
    }
}

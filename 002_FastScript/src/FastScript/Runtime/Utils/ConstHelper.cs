using System;

namespace FastScript.Runtime.Utils
{
    /// <summary>
    /// Characteristic of a constant
    /// </summary>
    public static class ConstHelper
    {
        /// <summary>
        /// Determines whether this instance is zero
        /// </summary>
        /// <param name="expr">Expression</param>
        /// <returns>true if is constant zero; otherwise, false</returns>
        public static bool IsConstantZero(this Expression expr)
        {
            if (!expr.IsConstant)
                return false;
            // A constant needs no context, so null is passed.
            var obj = expr.GetValue(null);
            // The nullable code lets a constant of a nullable numeric type be tested as its
            // underlying type. Decimal and all other codes give false.
            switch (expr.Type.NullableTypeCode)
            {
                case TypeCode.Char: return ((char)obj) == '\0';
                case TypeCode.SByte: return ((sbyte)obj) == 0;
                case TypeCode.Byte: return ((byte)obj) == 0;
                case TypeCode.Int16: return ((short)obj) == 0;
                case TypeCode.UInt16: return ((ushort)obj) == 0;
                case TypeCode.Int32: return ((int)obj) == 0;
                case TypeCode.UInt32: return ((uint)obj) == 0;
                case TypeCode.Int64: return ((long)obj) == 0;
                case TypeCode.UInt64: return ((ulong)obj) == 0;
                case TypeCode.Single: return ((float)obj) == 0;
                case TypeCode.Double: return ((double)obj) == 0;
                default: return false;
            }
        }
        /// <summary>
        /// Determines whether the specified object is a number that can get converted to the specified type
        /// </summary>
        /// <param name="value">Object</param>
        /// <param name="fitsIn">Target type</param>
        /// <returns></returns>
        public static bool NumericValueFitsIn(object value, TypeCode fitsIn)
        {
            if (value == null)
                return false;
            var code = Type.GetTypeCode(value.GetType());
            // The TypeCode values from SByte through Decimal are the numeric types. The comparison
            // below treats a lower code as fitting in a higher one. Char falls outside this range.
            if (code < TypeCode.SByte || code > TypeCode.Decimal)
                return false;
            if (fitsIn < TypeCode.SByte || fitsIn > TypeCode.Decimal)
                return false;
            if (code == TypeCode.Int32)
            {
                var val = (int)value;
                // This check must come before narrowing: -5 becomes SByte, whose code is below
                // Byte, and would otherwise count as fitting in Byte.
                if (val < 0 && OpHelper.IsUnsigned(fitsIn))
                    return false;
                // An int is ranked by the smallest type that holds its value: 100 is SByte, 200 is
                // Byte, 40000 is UInt16, and 70000 stays Int32.
                if (val >= sbyte.MinValue && val <= sbyte.MaxValue)
                    code = TypeCode.SByte;
                else if (val >= 0 && val <= byte.MaxValue)
                    code = TypeCode.Byte;
                else if (val >= short.MinValue && val <= short.MaxValue)
                    code = TypeCode.Int16;
                else if (val >= 0 && val <= ushort.MaxValue)
                    code = TypeCode.UInt16;
            }
            return (int)code <= (int)fitsIn;
        }
        /// <summary>
        /// Determines whether this expression is const and an integer value that fits in the target integer type.
        /// </summary>
        /// <param name="expr">Expression</param>
        /// <param name="fitsIn">Type</param>
        /// <returns></returns>
        public static bool IsConstantIntFitsIn(this Expression expr, TypeCode fitsIn)
        {
            if (!expr.IsConstant)
                return false;
            if (expr.Type.TypeCode != TypeCode.Int32) //const is always int
                return false;
            return NumericValueFitsIn(expr.GetValue(null), fitsIn);
        }
    }

}

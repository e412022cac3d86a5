using System;
using System.Numerics;

namespace FastScript.Runtime.Utils
{
    /// <summary>
    /// The C# predefined operators and conversions of the built-in types (numbers, char, bool, string, DateTime, object), applied to boxed values
    /// </summary>
    /// <remarks>
    /// TypeCodes name the operands' static types; the values are converted from their actual boxed type,
    /// so a boxed enum counts as its underlying value. Integer arithmetic is unchecked, decimal arithmetic is checked.
    /// </remarks>
    public static class OpHelper
    {
        /// <summary>
        /// Computes a binary operation on two non-null values (null operands are passed to <see cref="NullableOpWithNull"/>)
        /// </summary>
        /// <param name="op">Operation</param>
        /// <param name="left">Static type of the left operand</param>
        /// <param name="right">Static type of the right operand</param>
        /// <param name="l">Left value</param>
        /// <param name="r">Right value</param>
        /// <returns>The result, of the type <see cref="OpResult(BinaryOp, TypeCode, TypeCode, bool)"/> gives</returns>
        /// <exception cref="DivideByZeroException">Integer or decimal division by zero</exception>
        /// <exception cref="InvalidOperationException">The operation does not apply to the types</exception>
        public static object Op(BinaryOp op, TypeCode left, TypeCode right, object l, object r)
        {
            // Checked before the null test so a null operand still concatenates as "" when either
            // static type is string: "a" + null gives "a".
            if (op == BinaryOp.Addition && (left == TypeCode.String || right == TypeCode.String))
                return string.Concat(l, r);
            // From here on both values are non-null; any null goes the lifted way.
            if (l == null || r == null)
                return NullableOpWithNull(op, l, r);

            switch (op)
            {
                // Both operands arrive already evaluated, so && and || only combine the two values
                // here.
                case BinaryOp.LogicalAnd: return (bool)l && (bool)r;
                case BinaryOp.LogicalOr: return (bool)l || (bool)r;
                // Equality is dispatched before the type branches because it also covers
                // reference, bool and DateTime operands.
                case BinaryOp.Equal: return AreEqual(left, right, l, r);
                case BinaryOp.NotEqual: return !AreEqual(left, right, l, r);
                case BinaryOp.Shl:
                case BinaryOp.Shr:
                    // The count is read as int whatever its static type; Shift masks it to the
                    // width of the left type.
                    var count = As<int>(r);
                    // The left operand alone decides the result type, so a small type shifts as
                    // int: (byte)1 << 8 is 256.
                    switch (UnaryPromote(left))
                    {
                        case TypeCode.Int32: return Shift(op, As<int>(l), count);
                        case TypeCode.UInt32: return Shift(op, As<uint>(l), count);
                        case TypeCode.Int64: return Shift(op, As<long>(l), count);
                        case TypeCode.UInt64: return Shift(op, As<ulong>(l), count);
                    }
                    throw NotApplicable(op, left, right);
            }

            // These are the non-short-circuit bool operators; arithmetic and ordering on bool fall
            // to the throw.
            if (left == TypeCode.Boolean && right == TypeCode.Boolean)
            {
                bool a = (bool)l, b = (bool)r;
                switch (op)
                {
                    case BinaryOp.BitwiseAnd: return a & b;
                    case BinaryOp.BitOr: return a | b;
                    case BinaryOp.BitXor: return a ^ b;
                }
                throw NotApplicable(op, left, right);
            }

            // DateTime minus DateTime gives a TimeSpan; other arithmetic between two DateTimes
            // does not apply.
            if (left == TypeCode.DateTime && right == TypeCode.DateTime)
            {
                DateTime a = (DateTime)l, b = (DateTime)r;
                switch (op)
                {
                    case BinaryOp.Subtract: return a - b;
                    case BinaryOp.LessThan: return a < b;
                    case BinaryOp.LessOrEqual: return a <= b;
                    case BinaryOp.GreaterThan: return a > b;
                    case BinaryOp.GreaterOrEqual: return a >= b;
                }
                throw NotApplicable(op, left, right);
            }

            // Both values are converted to the promoted type first: int + long runs in long, float
            // + int in float.
            switch (RuntimePromote(left, right))
            {
                // Integer operators wrap on overflow (int.MaxValue + 1 is int.MinValue) and throw
                // DivideByZeroException on / or % by zero.
                case TypeCode.Int32: return Integer(op, As<int>(l), As<int>(r));
                case TypeCode.UInt32: return Integer(op, As<uint>(l), As<uint>(r));
                case TypeCode.Int64: return Integer(op, As<long>(l), As<long>(r));
                case TypeCode.UInt64: return Integer(op, As<ulong>(l), As<ulong>(r));
                case TypeCode.Single: return Number(op, As<float>(l), As<float>(r));
                case TypeCode.Double: return Number(op, As<double>(l), As<double>(r));
                case TypeCode.Decimal: return Number(op, As<decimal>(l), As<decimal>(r));
            }
            throw NotApplicable(op, left, right);
        }

        /// <summary>
        /// Computes a unary operation; ++ and -- (prefix or postfix) return the incremented value in the operand's type
        /// </summary>
        /// <param name="op">Operation</param>
        /// <param name="t">Static type of the operand</param>
        /// <param name="v">Value</param>
        /// <returns>The result, of the type <see cref="OpResult(UnaryOp, TypeCode)"/> gives; null if the value is null</returns>
        /// <exception cref="InvalidOperationException">The operation does not apply to the type</exception>
        public static object Op(UnaryOp op, TypeCode t, object v)
        {
            // Lifted unary operators map null to null.
            if (v == null)
                return null;

            switch (op)
            {
                case UnaryOp.LogicNot:
                    return !(bool)v;
                // ++ and -- stay in the operand's own type without promotion, so they wrap there:
                // a byte 255 incremented gives 0.
                case UnaryOp.PreIncr:
                case UnaryOp.PreDecr:
                    var up = op == UnaryOp.PreIncr;
                    switch (t)
                    {
                        case TypeCode.Char: return Step(As<char>(v), up);
                        case TypeCode.SByte: return Step(As<sbyte>(v), up);
                        case TypeCode.Byte: return Step(As<byte>(v), up);
                        case TypeCode.Int16: return Step(As<short>(v), up);
                        case TypeCode.UInt16: return Step(As<ushort>(v), up);
                        case TypeCode.Int32: return Step(As<int>(v), up);
                        case TypeCode.UInt32: return Step(As<uint>(v), up);
                        case TypeCode.Int64: return Step(As<long>(v), up);
                        case TypeCode.UInt64: return Step(As<ulong>(v), up);
                        case TypeCode.Single: return Step(As<float>(v), up);
                        case TypeCode.Double: return Step(As<double>(v), up);
                        case TypeCode.Decimal: return Step(As<decimal>(v), up);
                    }
                    break;
                case UnaryOp.Noop:
                case UnaryOp.Neg:
                    // Negating a uint goes through long so the result can hold it: -(5u) is -5L;
                    // ulong has no negation.
                    switch (op == UnaryOp.Neg && t == TypeCode.UInt32 ? TypeCode.Int64 : UnaryPromote(t))
                    {
                        case TypeCode.Int32: return Sign(op, As<int>(v));
                        // Only reached for unary plus, since a negated uint is mapped to long
                        // above.
                        case TypeCode.UInt32: return As<uint>(v);
                        case TypeCode.Int64: return Sign(op, As<long>(v));
                        // Negating a ulong breaks out to the throw.
                        case TypeCode.UInt64: if (op == UnaryOp.Noop) return As<ulong>(v); break;
                        case TypeCode.Single: return Sign(op, As<float>(v));
                        case TypeCode.Double: return Sign(op, As<double>(v));
                        case TypeCode.Decimal: return Sign(op, As<decimal>(v));
                    }
                    break;
                case UnaryOp.Complement:
                    // Complement works on the promoted type: ~(byte)0 is the int -1, not 255.
                    switch (UnaryPromote(t))
                    {
                        case TypeCode.Int32: return ~As<int>(v);
                        case TypeCode.UInt32: return ~As<uint>(v);
                        case TypeCode.Int64: return ~As<long>(v);
                        case TypeCode.UInt64: return ~As<ulong>(v);
                    }
                    break;
            }
            throw new InvalidOperationException($"Operator {op} cannot be applied to operand of type {t}");
        }

        /// <summary>
        /// Gives the result type of a built-in binary operation
        /// </summary>
        /// <param name="op">Operation</param>
        /// <param name="left">Type of the left operand (TypeCode.Empty for the null literal)</param>
        /// <param name="right">Type of the right operand (TypeCode.Empty for the null literal)</param>
        /// <param name="isNullable">An operand is a nullable value type: the operation is lifted</param>
        /// <returns>The result type (Nullable&lt;T&gt; for lifted operations other than comparisons); null if the operation does not apply</returns>
        public static Type OpResult(BinaryOp op, TypeCode left, TypeCode right, bool isNullable)
        {
            // Mirrors Op: string concatenation wins over every other rule, also with the null
            // literal.
            if (op == BinaryOp.Addition && (left == TypeCode.String || right == TypeCode.String))
                return typeof(string);

            var isEquality = op == BinaryOp.Equal || op == BinaryOp.NotEqual;
            // A null literal takes the type of the other operand. With a reference type only ==
            // and != apply; with a value type the operation becomes lifted. null == null gives
            // bool, since Empty is not a value type.
            if (left == TypeCode.Empty || right == TypeCode.Empty)
            {
                // null literal: compares with references; with a value type the operation is lifted
                var other = left == TypeCode.Empty ? right : left;
                if (!IsValueType(other))
                    return isEquality ? typeof(bool) : null;
                isNullable = true;
                if (left == TypeCode.Empty)
                    left = other;
                else
                    right = op == BinaryOp.Shl || op == BinaryOp.Shr ? TypeCode.Int32 : other;
            }

            Type result = null;
            switch (op)
            {
                case BinaryOp.Addition:
                case BinaryOp.Subtract:
                case BinaryOp.Mul:
                case BinaryOp.Div:
                case BinaryOp.Mod:
                    // Promote rejects DateTime, so the one arithmetic between two DateTimes is
                    // picked out first.
                    if (op == BinaryOp.Subtract && left == TypeCode.DateTime && right == TypeCode.DateTime)
                        result = typeof(TimeSpan);
                    else
                        result = ToType(Promote(left, right));
                    break;
                case BinaryOp.BitwiseAnd:
                case BinaryOp.BitOr:
                case BinaryOp.BitXor:
                    if (left == TypeCode.Boolean && right == TypeCode.Boolean)
                        result = typeof(bool);
                    else if (IsIntegral(left) && IsIntegral(right))
                        result = ToType(Promote(left, right));
                    break;
                case BinaryOp.Shl:
                case BinaryOp.Shr:
                    // the count must convert implicitly to int: char, sbyte, byte, short, ushort, int
                    if (IsIntegral(left) && right >= TypeCode.Char && right <= TypeCode.Int32)
                        result = ToType(UnaryPromote(left));
                    break;
                case BinaryOp.LogicalAnd:
                case BinaryOp.LogicalOr:
                    // && and || are never lifted: bool? operands give null.
                    return !isNullable && left == TypeCode.Boolean && right == TypeCode.Boolean ? typeof(bool) : null;
                default:
                    // Comparisons give bool even when lifted, so they return before the Nullable
                    // wrapping below.
                    return IsComparable(isEquality, left, right) ? typeof(bool) : null;
            }

            if (result != null && isNullable)
                result = typeof(Nullable<>).MakeGenericType(result);
            return result;
        }

        /// <summary>
        /// Gives the result type of a built-in unary operation
        /// </summary>
        /// <param name="op">Operation</param>
        /// <param name="t">Type of the operand</param>
        /// <returns>The result type; null if the operation does not apply</returns>
        public static Type OpResult(UnaryOp op, TypeCode t)
        {
            switch (op)
            {
                case UnaryOp.LogicNot:
                    return t == TypeCode.Boolean ? typeof(bool) : null;
                case UnaryOp.PreIncr:
                case UnaryOp.PreDecr:
                    // Like Op, ++ and -- keep the operand's type: incrementing a short gives
                    // short.
                    return IsNumeric(t) ? ToType(t) : null;
                case UnaryOp.Noop:
                    return IsNumeric(t) ? ToType(UnaryPromote(t)) : null;
                case UnaryOp.Neg:
                    // Matches Op, which negates a uint in long.
                    if (t == TypeCode.UInt32)
                        return typeof(long);
                    return IsNumeric(t) && t != TypeCode.UInt64 ? ToType(UnaryPromote(t)) : null;
                case UnaryOp.Complement:
                    return IsIntegral(t) ? ToType(UnaryPromote(t)) : null;
            }
            return null;
        }

        /// <summary>
        /// Converts a value like a C# cast between built-in types: unchecked numeric conversions
        /// (checked when decimal is the source or the target), unboxing from object, identity otherwise
        /// </summary>
        /// <param name="to">Target type (the underlying type for an enum)</param>
        /// <param name="from">Source type; TypeCode.Object means the value gets unboxed and must be of the target type</param>
        /// <param name="value">Value (a boxed enum counts as its underlying value)</param>
        /// <returns>The converted value; null if the value is null; the value itself if the target is object or a non-built-in type</returns>
        /// <exception cref="InvalidCastException">The value cannot be converted to the target type</exception>
        /// <exception cref="OverflowException">A decimal conversion overflows</exception>
        public static object ExplicitCast(TypeCode to, TypeCode from, object value)
        {
            if (value == null)
                return null;

            // The actual boxed type is used, not 'from'; for a boxed enum this is the code of its
            // underlying type.
            var code = Type.GetTypeCode(value.GetType());
            switch (to)
            {
                // No numeric conversion reaches these types: only a value already of the type
                // passes.
                case TypeCode.Boolean:
                case TypeCode.String:
                case TypeCode.DateTime:
                    if (code != to)
                        throw InvalidCast(to, value);
                    return value;
                // Object, DBNull and non-built-in targets take the value as it is.
                case TypeCode.Empty:
                case TypeCode.Object:
                case TypeCode.DBNull:
                    return value;
            }

            // Unboxing must match exactly, as in C#: (int)(object)5L throws InvalidCastException,
            // while (int)5L converts.
            if (!IsNumeric(code) || (from == TypeCode.Object && code != to))
                throw InvalidCast(to, value);
            return ConvertNumber(to, code, value);
        }

        /// <summary>
        /// Computes a lifted binary operation where one or both operands are null
        /// </summary>
        /// <param name="op">Operation</param>
        /// <param name="l">Left value</param>
        /// <param name="r">Right value</param>
        /// <returns>
        /// == and != compare null-ness; &lt;, &lt;=, &gt;, &gt;= give false; bool? &amp; and | follow three-valued logic
        /// (null &amp; false is false, null | true is true); + with a string concatenates (null as ""); otherwise null
        /// </returns>
        public static object NullableOpWithNull(BinaryOp op, object l, object r)
        {
            switch (op)
            {
                case BinaryOp.Equal:
                    // With at least one null, this is true only when both are null.
                    return ReferenceEquals(l, r);
                case BinaryOp.NotEqual:
                    return !ReferenceEquals(l, r);
                case BinaryOp.LessThan:
                case BinaryOp.LessOrEqual:
                case BinaryOp.GreaterThan:
                case BinaryOp.GreaterOrEqual:
                    return false;
                case BinaryOp.BitwiseAnd:
                    // The null stands for unknown: null & false is false, null & true stays null.
                    return l is false || r is false ? false : null;
                case BinaryOp.BitOr:
                    return l is true || r is true ? true : null;
                case BinaryOp.Addition:
                    return l is string || r is string ? string.Concat(l, r) : null;
            }
            return null;
        }

        /// <summary>
        /// Relies on the TypeCode order: Char through Decimal are contiguous, with Boolean below
        /// and DateTime above.
        /// </summary>
        private static bool IsNumeric(TypeCode t) => t >= TypeCode.Char && t <= TypeCode.Decimal;

        private static bool IsIntegral(TypeCode t) => t >= TypeCode.Char && t <= TypeCode.UInt64;

        internal static bool IsSigned(TypeCode t) => t == TypeCode.SByte || t == TypeCode.Int16 || t == TypeCode.Int32 || t == TypeCode.Int64;

        internal static bool IsUnsigned(TypeCode t) => t == TypeCode.Byte || t == TypeCode.UInt16 || t == TypeCode.UInt32 || t == TypeCode.UInt64;

        private static bool IsFloat(TypeCode t) => t == TypeCode.Single || t == TypeCode.Double;

        /// <summary>
        /// Only the built-in value types; other structs have TypeCode.Object and count as
        /// references in IsReference.
        /// </summary>
        private static bool IsValueType(TypeCode t) => t == TypeCode.Boolean || IsNumeric(t) || t == TypeCode.DateTime;

        private static bool IsReference(TypeCode t) => t == TypeCode.Object || t == TypeCode.DBNull || t == TypeCode.String;

        // C# unary numeric promotion: sbyte, byte, short, ushort, char -> int
        private static TypeCode UnaryPromote(TypeCode t) => IsIntegral(t) && t < TypeCode.Int32 ? TypeCode.Int32 : t;

        // C# binary numeric promotion; TypeCode.Empty where it is an error
        private static TypeCode Promote(TypeCode a, TypeCode b)
        {
            if (!IsNumeric(a) || !IsNumeric(b))
                return TypeCode.Empty;
            // decimal has no implicit conversion from float or double, so mixing them is an error.
            if (a == TypeCode.Decimal || b == TypeCode.Decimal)
                return IsFloat(a) || IsFloat(b) ? TypeCode.Empty : TypeCode.Decimal;
            if (a == TypeCode.Double || b == TypeCode.Double)
                return TypeCode.Double;
            if (a == TypeCode.Single || b == TypeCode.Single)
                return TypeCode.Single;
            // No type holds both ulong values and negative values, so ulong with a signed type is
            // an error; char and the unsigned types stay in ulong.
            if (a == TypeCode.UInt64 || b == TypeCode.UInt64)
                return IsSigned(a) || IsSigned(b) ? TypeCode.Empty : TypeCode.UInt64;
            if (a == TypeCode.Int64 || b == TypeCode.Int64)
                return TypeCode.Int64;
            // uint with a signed type widens to long: uint + int is long, while uint + char stays
            // uint.
            if (a == TypeCode.UInt32 || b == TypeCode.UInt32)
                return IsSigned(a) || IsSigned(b) ? TypeCode.Int64 : TypeCode.UInt32;
            return TypeCode.Int32;
        }

        // promotion at run time: ulong with a signed integer (a constant the compiler would convert) works in ulong
        private static TypeCode RuntimePromote(TypeCode a, TypeCode b)
        {
            var result = Promote(a, b);
            // Example: ulong + int with the int -1 runs in ulong, where -1 converts unchecked to
            // 18446744073709551615.
            if (result == TypeCode.Empty && IsIntegral(a) && IsIntegral(b))
                result = TypeCode.UInt64;
            return result;
        }

        private static bool IsComparable(bool isEquality, TypeCode left, TypeCode right)
        {
            // Any numeric pair, mixed ones like int < double included, compares in the promoted
            // type.
            if (Promote(left, right) != TypeCode.Empty)
                return true;
            if (left == TypeCode.DateTime && right == TypeCode.DateTime)
                return true;
            // Ordering applies only to numbers and DateTime.
            if (!isEquality)
                return false;
            return (left == TypeCode.Boolean && right == TypeCode.Boolean) || (IsReference(left) && IsReference(right));
        }

        private static bool AreEqual(TypeCode left, TypeCode right, object l, object r)
        {
            if (IsReference(left) || IsReference(right))
            {
                // reference equality, except for strings and boxed values (lifted struct operators)
                if (ReferenceEquals(l, r))
                    return true;
                // l is non-null here because Op handles nulls first. Strings compare by content
                // and boxed values through Equals, so a boxed 5 and a boxed 5L differ; other
                // objects compare only by identity.
                return (l is string || l.GetType().IsValueType) && l.Equals(r);
            }
            if (left == TypeCode.Boolean && right == TypeCode.Boolean)
                return (bool)l == (bool)r;
            if (left == TypeCode.DateTime && right == TypeCode.DateTime)
                return (DateTime)l == (DateTime)r;
            // Numeric equality after promotion: 1 == 1.0 is true in double.
            switch (RuntimePromote(left, right))
            {
                case TypeCode.Int32: return As<int>(l) == As<int>(r);
                case TypeCode.UInt32: return As<uint>(l) == As<uint>(r);
                case TypeCode.Int64: return As<long>(l) == As<long>(r);
                case TypeCode.UInt64: return As<ulong>(l) == As<ulong>(r);
                case TypeCode.Single: return As<float>(l) == As<float>(r);
                case TypeCode.Double: return As<double>(l) == As<double>(r);
                case TypeCode.Decimal: return As<decimal>(l) == As<decimal>(r);
            }
            throw NotApplicable(BinaryOp.Equal, left, right);
        }

        private static object Number<T>(BinaryOp op, T a, T b) where T : INumber<T>
        {
            switch (op)
            {
                case BinaryOp.Addition: return a + b;
                case BinaryOp.Subtract: return a - b;
                case BinaryOp.Mul: return a * b;
                // Integer division by zero throws; float and double give Infinity or NaN instead.
                case BinaryOp.Div: return a / b;
                case BinaryOp.Mod: return a % b;
                case BinaryOp.LessThan: return a < b;
                case BinaryOp.LessOrEqual: return a <= b;
                case BinaryOp.GreaterThan: return a > b;
                case BinaryOp.GreaterOrEqual: return a >= b;
            }
            throw new InvalidOperationException($"Operator {op} cannot be applied to operands of type {typeof(T).Name}");
        }

        private static object Integer<T>(BinaryOp op, T a, T b) where T : IBinaryInteger<T>
        {
            switch (op)
            {
                case BinaryOp.BitwiseAnd: return a & b;
                case BinaryOp.BitOr: return a | b;
                case BinaryOp.BitXor: return a ^ b;
            }
            // Bitwise operators are tried first; arithmetic and ordering are shared with Number.
            return Number(op, a, b);
        }

        // the count is masked by the type's bit width (& 31 or & 63), like C#
        private static object Shift<T>(BinaryOp op, T a, int count) where T : IBinaryInteger<T>
        {
            // >> is arithmetic for signed and logical for unsigned types: -8 >> 1 is -4. With
            // masking, 1 << 33 on an int is 2.
            return op == BinaryOp.Shl ? a << count : a >> count;
        }

        private static object Step<T>(T v, bool up) where T : INumber<T>
        {
            // Integer types wrap here (byte 255 + 1 is 0); decimal throws OverflowException at its
            // limits.
            return up ? v + T.One : v - T.One;
        }

        private static object Sign<T>(UnaryOp op, T v) where T : INumber<T>
        {
            // Negating int.MinValue gives int.MinValue again, as integer arithmetic is unchecked.
            return op == UnaryOp.Neg ? -v : v;
        }

        // reads a boxed number (or enum) as T, with C#'s implicit/explicit conversion if it is of another type
        private static T As<T>(object v)
        {
            // Fast path for a value already of type T; a boxed enum does not match a numeric T and
            // goes through the conversion.
            if (v is T t)
                return t;
            var code = Type.GetTypeCode(v.GetType());
            // bool, string, DateTime and other non-numbers cannot be read as numbers.
            if (!IsNumeric(code))
                throw InvalidCast(Type.GetTypeCode(typeof(T)), v);
            return (T)ConvertNumber(Type.GetTypeCode(typeof(T)), code, v);
        }

        private static object ConvertNumber(TypeCode to, TypeCode code, object value)
        {
            // A boxed enum is converted even when its code matches, so the caller gets a plain
            // number rather than the enum.
            if (code == to && !(value is Enum))
                return value;
            switch (code)
            {
                case TypeCode.Single:
                    var f = (float)value;
                    // float goes straight to decimal to keep float's precision: (decimal)0.1f is
                    // 0.1, while going through double would give 0.100000001490116.
                    return to == TypeCode.Decimal ? (decimal)f : FromDouble(to, f);
                case TypeCode.Double: return FromDouble(to, (double)value);
                case TypeCode.Decimal: return FromDecimal(to, (decimal)value);
                // ulong gets its own path because values above long.MaxValue would turn negative
                // through long: ulong.MaxValue would become -1.0 as a double.
                case TypeCode.UInt64: return FromUInt64(to, (ulong)value);
                // Every other integral source fits in long without loss, so one set of narrowing
                // casts serves them all.
                case TypeCode.Char: return FromInt64(to, (char)value);
                case TypeCode.SByte: return FromInt64(to, (sbyte)value);
                case TypeCode.Byte: return FromInt64(to, (byte)value);
                case TypeCode.Int16: return FromInt64(to, (short)value);
                case TypeCode.UInt16: return FromInt64(to, (ushort)value);
                case TypeCode.Int32: return FromInt64(to, (int)value);
                case TypeCode.UInt32: return FromInt64(to, (uint)value);
                case TypeCode.Int64: return FromInt64(to, (long)value);
            }
            throw InvalidCast(to, value);
        }

        private static object FromInt64(TypeCode to, long x)
        {
            // Narrowing drops the high bits: 300 to byte gives 44, -1 to uint gives 4294967295.
            unchecked
            {
                switch (to)
                {
                    case TypeCode.Char: return (char)x;
                    case TypeCode.SByte: return (sbyte)x;
                    case TypeCode.Byte: return (byte)x;
                    case TypeCode.Int16: return (short)x;
                    case TypeCode.UInt16: return (ushort)x;
                    case TypeCode.Int32: return (int)x;
                    case TypeCode.UInt32: return (uint)x;
                    case TypeCode.Int64: return x;
                    case TypeCode.UInt64: return (ulong)x;
                    case TypeCode.Single: return (float)x;
                    case TypeCode.Double: return (double)x;
                    case TypeCode.Decimal: return (decimal)x;
                }
            }
            throw InvalidCast(to, x);
        }

        private static object FromUInt64(TypeCode to, ulong x)
        {
            unchecked
            {
                switch (to)
                {
                    case TypeCode.Single: return (float)x;
                    case TypeCode.Double: return (double)x;
                    case TypeCode.Decimal: return (decimal)x;
                }
                // For integral targets only the low bits count, so going through long gives the
                // same result: ulong.MaxValue to int is -1.
                return FromInt64(to, (long)x);
            }
        }

        private static object FromDouble(TypeCode to, double x)
        {
            unchecked
            {
                // Fractions are cut toward zero: 2.7 gives 2 and -2.7 gives -2. The decimal target
                // still throws OverflowException outside its range, unchecked or not.
                switch (to)
                {
                    case TypeCode.Char: return (char)x;
                    case TypeCode.SByte: return (sbyte)x;
                    case TypeCode.Byte: return (byte)x;
                    case TypeCode.Int16: return (short)x;
                    case TypeCode.UInt16: return (ushort)x;
                    case TypeCode.Int32: return (int)x;
                    case TypeCode.UInt32: return (uint)x;
                    case TypeCode.Int64: return (long)x;
                    case TypeCode.UInt64: return (ulong)x;
                    case TypeCode.Single: return (float)x;
                    case TypeCode.Double: return x;
                    case TypeCode.Decimal: return (decimal)x;
                }
            }
            throw InvalidCast(to, x);
        }

        private static object FromDecimal(TypeCode to, decimal x)
        {
            // Decimal to integral conversions cut toward zero and throw OverflowException when out
            // of range, e.g. 300m to byte.
            switch (to)
            {
                case TypeCode.Char: return (char)x;
                case TypeCode.SByte: return (sbyte)x;
                case TypeCode.Byte: return (byte)x;
                case TypeCode.Int16: return (short)x;
                case TypeCode.UInt16: return (ushort)x;
                case TypeCode.Int32: return (int)x;
                case TypeCode.UInt32: return (uint)x;
                case TypeCode.Int64: return (long)x;
                case TypeCode.UInt64: return (ulong)x;
                case TypeCode.Single: return (float)x;
                case TypeCode.Double: return (double)x;
                case TypeCode.Decimal: return x;
            }
            throw InvalidCast(to, x);
        }

        private static Type ToType(TypeCode t)
        {
            switch (t)
            {
                case TypeCode.Boolean: return typeof(bool);
                case TypeCode.Char: return typeof(char);
                case TypeCode.SByte: return typeof(sbyte);
                case TypeCode.Byte: return typeof(byte);
                case TypeCode.Int16: return typeof(short);
                case TypeCode.UInt16: return typeof(ushort);
                case TypeCode.Int32: return typeof(int);
                case TypeCode.UInt32: return typeof(uint);
                case TypeCode.Int64: return typeof(long);
                case TypeCode.UInt64: return typeof(ulong);
                case TypeCode.Single: return typeof(float);
                case TypeCode.Double: return typeof(double);
                case TypeCode.Decimal: return typeof(decimal);
            }
            // Non-numeric codes give null, which OpResult reports as "not applicable".
            return null;
        }

        private static InvalidCastException InvalidCast(TypeCode to, object value)
        {
            return new InvalidCastException($"Cannot convert {value.GetType().Name} to {to}");
        }

        private static InvalidOperationException NotApplicable(BinaryOp op, TypeCode left, TypeCode right)
        {
            return new InvalidOperationException($"Operator {op} cannot be applied to operands of type {left} and {right}");
        }
    }
}

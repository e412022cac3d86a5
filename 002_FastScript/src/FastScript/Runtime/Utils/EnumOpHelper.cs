using FastScript.Runtime.Types;
using System;

namespace FastScript.Runtime.Utils
{
	internal static class EnumOpHelper
	{
		/// <summary>
		/// Gives a value computed as a number the .NET enum type it has (unchanged for other types)
		/// </summary>
		public static object ToEnumValue(TypeInfo type, object value)
		{
			return type is ReflectionEnumInfo enumType ? Enum.ToObject(enumType.EnumType, value) : value;
		}

		public static TypeInfo OpResult(UnaryOp op, Expression operand)
		{
			if (op == UnaryOp.PreIncr || op == UnaryOp.PreDecr || op == UnaryOp.Complement)
				return operand.Type;
			return null;
		}

		public static TypeInfo OpResult(BinaryOp op, Expression left, Expression right)
		{
			// it could be enum + number, number + enum or enum - number
			// or comparison or &,|,^ expressions on two enums
			TypeInfo t1 = left.Type;
			TypeInfo t2 = right.Type;
			bool et1 = t1 is EnumInfo;
			bool et2 = t2 is EnumInfo;
			bool oneIsEnum = et1 || et2;
			bool bothAreEnums = et1 && et2;

			bool FitsIn(TypeInfo enumType, Expression other)
			{
				var fitsIn = enumType.NullableTypeCodeOrEnum;
				var type = other.Type.TypeCode;
				if (other.IsConstantIntFitsIn(fitsIn))
					return true;
				if (type >= TypeCode.SByte && type <= TypeCode.Decimal && type <= fitsIn)
					return true;
				return false;
			}

			if (!oneIsEnum)
				return null;
			if (bothAreEnums && t1 != t2)
				return null;
			if (op == BinaryOp.Addition || op == BinaryOp.Subtract)
			{
				if (bothAreEnums)
					return null; // it's not allowed
				if (et1)
				{
					if (!FitsIn(t1, right))
						return null;
					return t1;
				}
				if (et2)
				{
					if (!FitsIn(t2, left))
						return null;
					return t2;
				}
			}
			if ((op == BinaryOp.BitwiseAnd || op == BinaryOp.BitOr || op == BinaryOp.BitXor))
			{
				// this expression is defined only for two enums
				if(!bothAreEnums)
					return null;
				return t1;
			}
			if (op.IsComparison())
			{
				if (bothAreEnums || left.IsConstantZero() || right.IsConstantZero())
					return left.ToType(typeof(bool));
			}
			return null;
		}
	}
}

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
			// Enum.ToObject boxes the number as the enum type.
			return type is ReflectionEnumInfo enumType ? Enum.ToObject(enumType.EnumType, value) : value;
		}

		public static TypeInfo OpResult(UnaryOp op, Expression operand)
		{
			// ++, -- and ~ keep the enum type. Null means no enum rule applies.
			if (op == UnaryOp.PreIncr || op == UnaryOp.PreDecr || op == UnaryOp.Complement)
				return operand.Type;
			return null;
		}

		public static TypeInfo OpResult(BinaryOp op, Expression left, Expression right)
		{
			// it could be enum + number, number + enum or enum - number
			// or comparison or &,|,^ expressions on two enums
			TypeInfo leftType = left.Type;
			TypeInfo rightType = right.Type;
			bool leftIsEnum = leftType is EnumInfo;
			bool rightIsEnum = rightType is EnumInfo;
			bool oneIsEnum = leftIsEnum || rightIsEnum;
			bool bothAreEnums = leftIsEnum && rightIsEnum;

			// The number must be a constant int that fits the enum's underlying type, or be of a
			// numeric type no wider than that type.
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
			if (bothAreEnums && leftType != rightType)
				return null;
			if (op == BinaryOp.Addition || op == BinaryOp.Subtract)
			{
				if (bothAreEnums)
					return null; // it's not allowed
				if (leftIsEnum)
				{
					if (!FitsIn(leftType, right))
						return null;
					return leftType;
				}
				if (rightIsEnum)
				{
					if (!FitsIn(rightType, left))
						return null;
					return rightType;
				}
			}
			if ((op == BinaryOp.BitwiseAnd || op == BinaryOp.BitOr || op == BinaryOp.BitXor))
			{
				// this expression is defined only for two enums
				if(!bothAreEnums)
					return null;
				return leftType;
			}
			if (op.IsComparison())
			{
				// An enum compares with another enum of the same type or with a constant zero.
				if (bothAreEnums || left.IsConstantZero() || right.IsConstantZero())
					return left.ToType(typeof(bool));
			}
			return null;
		}
	}
}

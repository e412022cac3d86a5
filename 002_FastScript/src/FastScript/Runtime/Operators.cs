using System;

namespace FastScript.Runtime
{
	/// <summary>
	/// Binary operations
	/// </summary>
	public enum BinaryOp
	{
		Addition,
		Subtract,
		Mul,
		Div,
		Mod,
		BitwiseAnd,
		BitOr,
		BitXor,
		Shl,
		Shr,
		LogicalAnd,
		LogicalOr,
		/// <summary>
		/// The comparisons must stay last, because IsComparison treats every value from Equal on as
		/// one.
		/// </summary>
		Equal,
		NotEqual,
		LessThan,
		LessOrEqual,
		GreaterThan,
		GreaterOrEqual
	}

	/// <summary>
	/// Unary operations; <see cref="PreIncr"/> and <see cref="PreDecr"/> stand for both the prefix and the postfix form
	/// </summary>
	public enum UnaryOp
	{
		Noop,
		Neg,
		LogicNot,
		Complement,
		PreIncr,
		PreDecr
	}

	/// <summary>
	/// Methods extensions for operations
	/// </summary>
	public static class OpMixins
	{
		/// <summary>
		/// Gets the name of the .NET method that implements the operation (e.g. op_Addition)
		/// </summary>
		public static string GetOpMethodName(this BinaryOp op)
		{
			switch (op)
			{
				case BinaryOp.Subtract: return "op_Subtraction";
				case BinaryOp.Mul: return "op_Multiply";
				case BinaryOp.Div: return "op_Division";
				case BinaryOp.Mod: return "op_Modulus";
				case BinaryOp.Shl: return "op_LeftShift";
				case BinaryOp.Shr: return "op_RightShift";
				case BinaryOp.BitOr: return "op_BitwiseOr";
				case BinaryOp.BitXor: return "op_ExclusiveOr";
				case BinaryOp.Equal: return "op_Equality";
				case BinaryOp.NotEqual: return "op_Inequality";
				case BinaryOp.LessOrEqual: return "op_LessThanOrEqual";
				case BinaryOp.GreaterOrEqual: return "op_GreaterThanOrEqual";
			}
			// Unlisted names map by enum name. For example, Addition gives "op_Addition",
			// BitwiseAnd gives "op_BitwiseAnd" and LessThan gives "op_LessThan".
			return "op_" + op;
		}

		/// <summary>
		/// Gets the name of the .NET method that implements the operation (e.g. op_UnaryNegation)
		/// </summary>
		public static string GetOpMethodName(this UnaryOp op)
		{
			switch (op)
			{
				case UnaryOp.Noop: return "op_UnaryPlus";
				case UnaryOp.Neg: return "op_UnaryNegation";
				case UnaryOp.LogicNot: return "op_LogicalNot";
				case UnaryOp.Complement: return "op_OnesComplement";
				case UnaryOp.PreIncr: return "op_Increment";
				// PreDecr and any value outside the enum map here.
				default: return "op_Decrement";
			}
		}

		/// <summary>
		/// Determines whether the operation compares its operands
		/// </summary>
		public static bool IsComparison(this BinaryOp op)
		{
			// Relies on Equal through GreaterOrEqual being the last six members.
			return op >= BinaryOp.Equal;
		}
	}
}

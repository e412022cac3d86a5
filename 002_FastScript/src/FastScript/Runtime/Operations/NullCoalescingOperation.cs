/*
 * Implements the ?? operator. Init works out the result type from both operand types and prepares
 * implicit casts, and GetValue depends on that setup. GetValue evaluates the right side only when
 * the left is null. Init returns false when the operand types cannot be combined.
 */
#region Using Directives

using System;

using FastScript.Runtime.Types;
using FastScript.Runtime.Utils;

#endregion

namespace FastScript.Runtime.Operations
{
    public class NullCoalescingOperation: BinaryOperationBase
    {
        private TypeInfo _type;
        private ImplicitCastOp _leftCastOp;
        private ImplicitCastOp _rightCastOp;

        public override TypeInfo Type
        {
            get
            {
                return _type;
            }
        }

        public override object GetValue(DataContext context)
        {
            if (Left == null)
            {
                throw new ArgumentNullException(nameof(Left));
            }

            if (Right == null)
            {
                throw new ArgumentNullException(nameof(Right));
            }

            object left = Left.GetValue(context);

            // f1 = f2 ?? f3;
            if (left != null)
            {
                // The casts prepared by Init convert whichever side differs to the result type.
                return (_leftCastOp == null) ? left : _leftCastOp.GetValue(left);
            }

            // The right side is evaluated only here, so its side effects happen only when the left
            // value is null.
            object right = Right.GetValue(context);

            // f1 = null ?? null;
            if (right == null)
            {
                return null;
            }

            // f1 = null ?? fN;
            return (_rightCastOp == null) ? right : _rightCastOp.GetValue(right);
        }

        public bool Init()
        {
            TypeInfo leftType = Left.Type;
            TypeInfo rightType = Right.Type;

            // null ?? null
            if (leftType == TypeInfo.Null && rightType == TypeInfo.Null)
            {
                _type = TypeInfo.Null;
                return true;
            }

            bool isLeftNullable = leftType.IsNullable;
            bool isRightNullable = rightType.IsNullable;

            // x ?? null
            if (!isLeftNullable && leftType.IsValueType)
            {
                // A plain value type on the left, such as int, can never be null, so the operator
                // is rejected.
                return false;
            }

            // Get real types for the operands
            if (isLeftNullable)
            {
                leftType = leftType.GetNullableUnderlyingType();
            }

            if (isRightNullable)
            {
                rightType = rightType.GetNullableUnderlyingType();
            }

            // Nullable wrappers are removed before the types are compared, so int? ?? int compares
            // int with int and needs no cast.
            TypeInfo resultType = leftType;
    
            // Maybe we need a type cast?
            if (leftType != rightType)
            {
                if (TypeHelper.IsImplicitlyAssignableFrom(leftType, rightType))
                {
                    resultType = leftType;
                    _rightCastOp = new ImplicitCastOp(rightType, resultType);
                }
                else if (TypeHelper.IsImplicitlyAssignableFrom(rightType, leftType))
                {
                    // For int? ?? long, if long accepts int implicitly, the result is long and the
                    // left value is cast.
                    resultType = rightType;
                    _leftCastOp = new ImplicitCastOp(leftType, resultType);
                }
                else
                {
                    // n ?? string
                    if (rightType != TypeInfo.Null)
                    {
                        // Types with no implicit conversion in either direction are rejected
                        // unless the right side is the null literal.
                        return false;
                    }
                }
            }

            // If left operand is a value- and right operand is null type we should use a nullable version of the type
            if (leftType.IsValueType && (isRightNullable || rightType == TypeInfo.Null))
            {
                // int? ?? int? therefore yields int?, while int? ?? int stays int.
                resultType = NullableHelper.MakeNullableType(resultType);
            }

            _type = resultType;           
            return true;
        }

        public NullCoalescingOperation(RuntimeObject parent) : base(parent)
        {
        }
    }
}

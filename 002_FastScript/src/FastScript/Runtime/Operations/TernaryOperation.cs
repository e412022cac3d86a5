/*
 * Implements the conditional operator. Init unifies the two branch types by wrapping one branch in
 * an implicit cast, and GetValue evaluates only the branch the condition selects.
 */
#region Using Directives

using System;

using FastScript.Runtime.Types;
using FastScript.Runtime.Utils;

#endregion

namespace FastScript.Runtime.Operations
{
    public class TernaryOperation : BinaryOperationBase
    {
        private TypeInfo _type;

        public Expression Condition { get; set; }

        public override TypeInfo Type
        {
            get
            {
                return _type;
            }
        }

        public override bool IsConstant
        {
            get
            {
                // Constant only when a condition exists, the condition is constant, and the base
                // check passes.
                return Condition != null && Condition.IsConstant && base.IsConstant;
            }
        }

        public override object GetValue(DataContext context)
        {
            // return either the left or the right operand based on the condition
            return (bool)Condition.GetValue(context) ? Left.GetValue(context) : Right.GetValue(context);
        }

        public bool Init()
        {
            TypeInfo type = Left.Type;

            // Maybe we need a type cast?
            if (Left.Type != Right.Type)
            {
                if (TypeHelper.IsImplicitlyAssignableFrom(Left.Type, Right.Type))
                {
                    type = Left.Type;
                    Right = TypeHelper.ImplicitCast(this, Right, type);
                }
                else if (TypeHelper.IsImplicitlyAssignableFrom(Right.Type, Left.Type))
                {
                    type = Right.Type;
                    // With an int left branch and a double right branch, if double accepts int
                    // implicitly, the type is double and the left branch is cast.
                    Left = TypeHelper.ImplicitCast(this, Left, type);
                }
                else
                {
                    // Branches with no implicit conversion in either direction make Init fail.
                    return false;
                }
            }

            _type = type;
            return true;
        }

        public TernaryOperation(RuntimeObject parent) : base(parent)
        {
        }
    }
}

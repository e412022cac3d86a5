/*
 * Reads or writes one element of the array produced by the inner Expression, with optional
 * null-conditional short-circuiting. Each read or write evaluates the array and every index
 * expression again.
 */
#region Using Directives

using System;

using FastScript.Runtime.Types;

#endregion

namespace FastScript.Runtime.Expressions
{
    public class ArrayAccessExpression: NullConditionalExpression
    {
        public Expression[] Arguments { get; set; }
        public override Types.TypeInfo Type { get; }


        public override bool IsReadonly(RuntimeObject caller)
        {
            return false;
        }

        private int[] MakeIndexArray(DataContext context)
        {
            
            var argumentCount = Arguments?.Length ?? 0;            
            var indices = new int[argumentCount];
            for (var i = 0; i < argumentCount; i++)
            {
                // Convert.ChangeType lets any convertible index value work, so a long 2 becomes
                // int 2; a[1, 2] yields {1, 2}, one entry per dimension.
                indices[i] = (int)Convert.ChangeType(Arguments[i].GetValue(context), typeof(int));
            }

            return indices;
        }

        private Array GetArray(DataContext context)
        {
            var array = Expression?.GetValue(context);
            if (HasNullConditionalOperator && array == null)
            {
                return null;
            }
            // A null array without ?. reaches this line and raises the same InvalidCastException
            // as a non-array value.
            return array as Array ?? throw new InvalidCastException("Array type required");
        }

        public override object GetValue(DataContext context)
        {
            return GetArray(context)?.GetValue(MakeIndexArray(context));
        }

        public override void SetValue(DataContext context, object value)
        {
            GetArray(context).SetValue(value, MakeIndexArray(context));
        }

        public ArrayAccessExpression(RuntimeObject parent, TypeInfo type, bool hasNullConditionalOperator) : base(
          parent, hasNullConditionalOperator)
        {
            Type = GetType(type);
        }
    }
}

/*
 * Packs the expressions passed to a params parameter into a new one-dimensional array of the
 * element type on each evaluation.
 */
#region Using Directives

using System;

#endregion

namespace FastScript.Runtime.Expressions
{
    public class ParamArrayExpression: Expression
    {
        public Expression[] Expressions { get; set; }
        public override Types.TypeInfo Type { get; }

        public override object GetValue(DataContext context)
        {
            var count = Expressions?.Length ?? 0;
            // With no expressions the result is an empty array, not null.
            var arr = Array.CreateInstance(Type.GetElementType().UnderlyingSystemType, count);

            for (var i = 0; i < count; i++)
            {
                arr.SetValue(Expressions[i].GetValue(context), i);
            }

            return arr;
        }

        public ParamArrayExpression(RuntimeObject parent, Types.TypeInfo type) : base(parent)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // Type must be an array type because GetValue uses its element type.
            if (!type.IsArray)
            {
                throw new ArgumentException("Must be array type", nameof(type));
            }

            Type = type;
        }
    }
}

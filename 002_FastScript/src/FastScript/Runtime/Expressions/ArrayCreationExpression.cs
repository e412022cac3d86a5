/*
 * Builds a new array on each evaluation from size expressions and initializers, and fills the
 * remaining elements of a script value type with fresh instances.
 */
#region Using Directives

using System;

#endregion

namespace FastScript.Runtime.Expressions
{
    public class ArrayCreationExpression: Expression
    {
        public override Types.TypeInfo Type { get; }

        public Expression[] Arguments { get; set; }
        public Expression[] Initializers { get; set; }

        public override object GetValue(DataContext context)
        {
            int[] indices = null;
            var argumentCount = Arguments?.Length ?? 0;
            var initializerCount = Initializers?.Length ?? 0;

            if (argumentCount == 0)
            {
                // Size of the array is given by its initializers
                indices = new[] { initializerCount };
            }
            else
            {
                indices = new int[argumentCount];
                for (int i = 0; i < argumentCount; i++)
                {
                    // Each size must evaluate to a boxed int, because this is a direct unboxing
                    // cast; new T[2, 3] gives {2, 3}.
                    indices[i] = (int)Arguments[i].GetValue(context);
                }
            }

            var arr = Array.CreateInstance(Type.GetElementType().UnderlyingSystemType, indices);
            for (int i = 0; i < initializerCount; i++)
            {
                // Initializers are stored with a single index, so they fill a one-dimensional
                // array in order.
                arr.SetValue(Initializers[i].GetValue(context), i);
            }
            // For a rank-1 array of a script value type, the slots after the initializers get
            // CreateInstance results; new S[3] { s0 } fills slots 1 and 2.
            for (int i = initializerCount; arr.Rank == 1 && Type.GetElementType() is Types.ScriptTypeInfo { IsValueType: true } structType && i < arr.Length; i++)
                arr.SetValue(structType.CreateInstance(), i);

            return arr;
        }

        public ArrayCreationExpression(RuntimeObject parent, Types.TypeInfo type) : base(parent)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            if (!type.IsArray)
            {
                throw new ArgumentException("Must be array type", nameof(type));
            }

            Type = type;
        }
    }
}

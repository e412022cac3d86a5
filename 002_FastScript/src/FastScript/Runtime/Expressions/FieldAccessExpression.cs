/*
 * Reads and writes a field on the parent value and takes its readonly and constant status from the
 * FieldInfo. Reads return null under ?. when the parent is null, and the result type is made
 * nullable in that case.
 */
#region Using Directives

using System.Diagnostics.CodeAnalysis;

using FastScript.Runtime.Types;

#endregion

namespace FastScript.Runtime.Expressions
{
    public class FieldAccessExpression: MemberAccessExpression
    {
        public FieldInfo Field { get; }
        public override TypeInfo Type { get; }

        public override bool IsReadonly(RuntimeObject caller)
        {
            return Field.IsReadonly(caller);
        }

        public override bool IsConstant
        {
            get
            {
                return Field.IsConstant;
            }
        }

        public override object GetValue(DataContext context)
        {
            object parentValue = GetParentValue(context);

            if (HasNullConditionalOperator && parentValue == null)
            {
                return null;
            }

            return Field.GetValue(parentValue);
        }

        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        public override void SetValue(DataContext context, object value)
        {
            // Without an Expression the parent value is the DataContext itself, so a field of the
            // current context is set directly.
            object parentValue = GetParentValue(context);
            Field.SetValue(parentValue, value);
        }

        public FieldAccessExpression(RuntimeObject parent, FieldInfo field, bool hasNullConditionalOperator) : base(
          parent, hasNullConditionalOperator)
        {
            Field = field;
            Type = GetType(field.Type);
        }
    }
}

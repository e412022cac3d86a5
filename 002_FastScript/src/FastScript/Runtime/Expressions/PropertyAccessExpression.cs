/*
 * Reads and writes a property on the parent value, possibly indexed by Arguments. Abstract and
 * virtual properties are resolved the same way method calls resolve them.
 */
#region Using Directives

using FastScript.Runtime.Types;

#endregion

namespace FastScript.Runtime.Expressions
{
    public class PropertyAccessExpression: ParameterizedMemberAccessExpression
    {
        public PropertyInfo Property { get; }
        public override TypeInfo Type { get; }
        public override Parameter[] Parameters { get; }

        public override bool IsReadonly(RuntimeObject caller)
        {
            return Property.IsReadonly(caller);
        }

        private PropertyInfo GetProperty(object parentValue)
        {
            var property = Property;
            if (property.IsAbstract)
            {
                // Interface lookup comes before the VMT lookup, so an implementation found here
                // can still be redirected further.
                property = GetInterfaceMemberImpl(property, parentValue) as PropertyInfo;
            }

            if (UseVMT && property.IsVirtual)
            {
                property = GetMostDerivedVirtual(property, parentValue) as PropertyInfo;
            }

            return property;
        }

        public override object GetValue(DataContext context)
        {
            var parentValue = GetParentValue(context);
            if (HasNullConditionalOperator && parentValue == null)
            {
                return null;
            }

            // Arguments are passed as given, because this class does not run Optimize on them.
            return GetProperty(parentValue).GetValue(
              parentValue,
              context,
              Arguments);
        }

        public override void SetValue(DataContext context, object value)
        {
            var parentValue = GetParentValue(context);
            // Writes repeat the resolution against the current parent value, so the setter is
            // chosen the same way as the getter.
            GetProperty(parentValue).SetValue(
              parentValue,
              value,
              context,
              Arguments);
        }

        public PropertyAccessExpression(RuntimeObject parent, PropertyInfo property, bool hasNullConditionalOperator) : base(
          parent, hasNullConditionalOperator)
        {
            Property = property;
            Type = GetType(Property.Type);
            Parameters = property.Parameters.ToArray();
        }
    }
}

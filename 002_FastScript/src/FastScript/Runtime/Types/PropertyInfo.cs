namespace FastScript.Runtime.Types
{
    /// <summary>
    /// Holds information about the property.
    /// </summary>
    public abstract class PropertyInfo : ParameterizedMember
    {
        /// <summary>
        /// Gets the type of the property.
        /// </summary>
        public abstract TypeInfo Type { get; }

        /// <summary>
        /// Determines whether this property is readonly.
        /// </summary>
        public abstract bool IsReadonly(RuntimeObject caller);

        /// <summary>
        /// Gets the value of this property.
        /// </summary>
        public abstract object GetValue(object instance, object[] args);

        /// <summary>
        /// Gets the value of this property.
        /// </summary>
        public abstract object GetValue(object instance, DataContext callingContext, Expression[] args);

        /// <summary>
        /// Sets the value of this property.
        /// </summary>
        public abstract void SetValue(object instance, object value, object[] args);

        /// <summary>
        /// Sets the value of this property.
        /// </summary>
        public abstract void SetValue(object instance, object value, DataContext callingContext, Expression[] args);

        /// <summary>
        /// Gets the getter of this property.
        /// </summary>
        public MethodInfo GetMethod { get; protected set; }

        /// <summary>
        /// Gets the setter of this property.
        /// </summary>
        public MethodInfo SetMethod { get; protected set; }

        /// <inheritdoc />
        public override string ToString()
        {
            return "Property " + Name;
        }

        /// <summary>
        /// Order matters: parameters, then type, then which accessors exist, then accessor access.
        /// The first mismatch is returned.
        /// </summary>
        internal SignatureResult IsSameSignature(PropertyInfo other)
        {
            if (other == null) return SignatureResult.NotMatch;

            if (!IsSameParameters(other))
            {
                return SignatureResult.NotMatch;
            }

            // The property type plays the role of a method's return type, hence
            // ReturnTypesNotMatch.
            if (Type != other.Type)
            {
                return SignatureResult.ReturnTypesNotMatch;
            }

            // Fails when exactly one side has a getter, or exactly one side has a setter.
            if ((GetMethod != null != (other.GetMethod != null)) || (SetMethod != null != (other.SetMethod != null)))
            {
                return SignatureResult.AccessorsNotMatch;
            }

            // The check above guarantees that other has an accessor wherever this one does, so
            // other.GetMethod and other.SetMethod are not null here.
            if ((GetMethod != null && GetMethod.AccessModifiers != other.GetMethod.AccessModifiers)
                || (SetMethod != null && SetMethod.AccessModifiers != other.SetMethod.AccessModifiers))
            {
                return SignatureResult.AccessModifiersNotMatch;
            }

            return SignatureResult.Match;
        }

        /// <inheritdoc />
        public PropertyInfo(RuntimeObject parent) : base(parent)
        {
        }
    }
}

namespace FastScript.Runtime.Types
{
    /// <summary>
    /// Holds information about the method.
    /// </summary>
    public abstract class MethodInfo : MethodBase
    {
        /// <summary>
        /// Invokes the method.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="args">Arguments.</param>
        /// <returns></returns>
        public abstract object Invoke(object instance, object[] args);

        /// <summary>
        /// Invokes the method.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="callingContext">The calling context.</param>
        /// <param name="args">Arguments.</param>
        /// <returns></returns>
        public abstract object Invoke(object instance, DataContext callingContext, Expression[] args);

        /// <summary>
        /// Gets a value that indicates whether this instance is an extension method.
        /// </summary>
        public virtual bool IsExtension => false;

        /// <summary>
        /// Makes the generic method with the specified type arguments.
        /// </summary>
        /// <param name="arguments">The type arguments.</param>
        /// <returns></returns>
        public abstract MethodInfo MakeGenericMethod(TypeInfo[] arguments);

        /// <inheritdoc />
        public MethodInfo(RuntimeObject parent) : base(parent)
        {
        }
    }
}

/*
 * Method wrapper that reports a substituted return type, while invocation, generic details, name,
 * declaring type and modifiers come from the wrapped method. Parameters are filled in separately
 * by the code that creates the wrapper.
 */
namespace FastScript.Runtime.Types
{
    internal class WrappedMethod : MethodInfo, IDataContextOwner
    {
        private readonly MethodInfo _method;
        private readonly TypeInfo _returnType;

        private int _slotCount;

        public override TypeInfo ReturnType => _returnType;

        public override bool IsGenericMethodDefinition => _method.IsGenericMethodDefinition;

        public override string Name => _method.Name;

        public override TypeInfo DeclaringType => _method.DeclaringType;

        public override Modifiers Modifiers => _method.Modifiers;

        /// <summary>
        /// These are the wrapped method's generic arguments, not mapped ones.
        /// </summary>
        public override TypeInfo[] GetGenericArguments()
        {
            return _method.GetGenericArguments();
        }

        public override object Invoke(object instance, object[] args)
        {
            return _method.Invoke(instance, args);
        }

        public override object Invoke(object instance, DataContext callingContext, Expression[] args)
        {
            return _method.Invoke(instance, callingContext, args);
        }

        public override MethodInfo MakeGenericMethod(TypeInfo[] arguments)
        {
            throw new System.NotImplementedException();
        }
        
        /// <summary>
        /// Local slot indices start at 0 and rise by one per call.
        /// </summary>
        int IDataContextOwner.AddSlot(RuntimeObject obj)
        {
            return _slotCount++;
        }

        public WrappedMethod(RuntimeObject parent, MethodInfo method, TypeInfo returnType) : base(parent)
        {
            _slotCount = 0;
            _method = method;
            _returnType = returnType;
            // Construction alone attaches the wrapper, so it already exists when parameters are
            // added to it.
            this.AddToScope();
        }
    }
}

/*
 * Constructor wrapper. Invocation, name, declaring type and modifiers come from the wrapped
 * constructor, while the return type is the one supplied, which GenericHelper sets to the wrapping
 * type.
 */
namespace FastScript.Runtime.Types
{
    internal class WrappedConstructor : ConstructorInfo, IDataContextOwner
    {
        private readonly ConstructorInfo _constructor;
        private readonly TypeInfo _returnType;

        private int _slotCount;

        public override TypeInfo ReturnType => _returnType;

        public override string Name => _constructor.Name;

        public override TypeInfo DeclaringType => _constructor.DeclaringType;

        public override Modifiers Modifiers => _constructor.Modifiers;

        public override object Invoke(object[] args)
        {
            return _constructor.Invoke(args);
        }

        public override object Invoke(DataContext callingContext, Expression[] args)
        {
            return _constructor.Invoke(callingContext, args);
        }
        
        /// <summary>
        /// Local slot indices start at 0 and rise by one per call.
        /// </summary>
        int IDataContextOwner.AddSlot(RuntimeObject obj)
        {
            return _slotCount++;
        }

        public WrappedConstructor(TypeInfo parent, ConstructorInfo constructor, TypeInfo returnType) : base(parent)
        {
            _slotCount = 0;
            _constructor = constructor;
            _returnType = returnType;
            // Construction alone attaches the wrapper, so callers may discard the new instance.
            this.AddToScope();
        }
    }
}

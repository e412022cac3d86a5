/*
 * Property wrapper that reports a substituted type. All reads, writes and the read-only check pass
 * straight to the wrapped property with the same instance and arguments. Index parameters are
 * added afterwards by the code that creates it.
 */
using System;

namespace FastScript.Runtime.Types
{
    internal class WrappedProperty : PropertyInfo, IDataContextOwner
    {
        private readonly PropertyInfo _property;
        private readonly TypeInfo _type;

        private int _slotCount;

        /// <summary>
        /// Only the reported type differs; values returned by GetValue are whatever the wrapped
        /// property returns.
        /// </summary>
        public override TypeInfo Type => _type;

        public override bool IsReadonly(RuntimeObject caller)
        {
            return _property.IsReadonly(caller);
        }

        public override string Name => _property.Name;

        public override TypeInfo DeclaringType => _property.DeclaringType;

        public override Modifiers Modifiers => _property.Modifiers;

        public override object GetValue(object instance, object[] args)
        {
            return _property.GetValue(instance, args);
        }

        public override object GetValue(object instance, DataContext callingContext, Expression[] args)
        {
            return _property.GetValue(instance, callingContext, args);
        }

        public override void SetValue(object instance, object value, object[] args)
        {
            _property.SetValue(instance, value, args);
        }

        public override void SetValue(object instance, object value, DataContext callingContext, Expression[] args)
        {
            _property.SetValue(instance, value, callingContext, args);
        }
        
        /// <summary>
        /// Local slot indices start at 0 and rise by one per call.
        /// </summary>
        int IDataContextOwner.AddSlot(RuntimeObject obj)
        {
            return _slotCount++;
        }

        public WrappedProperty(RuntimeObject parent, PropertyInfo property, TypeInfo type) : base(parent)
        {
            _slotCount = 0;
            _property = property;
            _type = type;
            // Construction alone attaches the wrapper before its parameters are added.
            this.AddToScope();
        }
    }
}

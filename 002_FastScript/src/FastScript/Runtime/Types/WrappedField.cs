/*
 * Field wrapper that reports a substituted type, while reads, writes, read-only and constant
 * checks, name and modifiers all defer to the wrapped field.
 */
namespace FastScript.Runtime.Types
{
    internal class WrappedField : FieldInfo
    {
        private readonly FieldInfo _field;
        private readonly TypeInfo _type;

        public override TypeInfo Type => _type;

        public override bool IsReadonly(RuntimeObject caller)
        {
            return _field.IsReadonly(caller);
        }

        public override bool IsConstant => _field.IsConstant;

        public override string Name => _field.Name;

        public override TypeInfo DeclaringType => _field.DeclaringType;

        public override Modifiers Modifiers => _field.Modifiers;

        public override object GetValue(object instance)
        {
            return _field.GetValue(instance);
        }

        public override void SetValue(object instance, object value)
        {
            _field.SetValue(instance, value);
        }
        
        public WrappedField(RuntimeObject parent, FieldInfo field, TypeInfo type) : base(parent)
        {
            _field = field;
            _type = type;
            // Construction alone attaches the wrapper, which is why callers may discard the new
            // instance.
            this.AddToScope();
        }
    }
}

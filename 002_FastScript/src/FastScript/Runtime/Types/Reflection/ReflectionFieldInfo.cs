/*
 * Exposes a .NET field to scripts, forwarding reads and writes to the reflected field and mapping
 * its static flag onto Modifiers.
 */
using System.Reflection;

namespace FastScript.Runtime.Types
{
    internal class ReflectionFieldInfo : FieldInfo
    {
        public System.Reflection.FieldInfo Field { get;  }
        public override string Name => Field.Name;
        public override TypeInfo Type { get; }
        public override TypeInfo DeclaringType { get; }
        public override Modifiers Modifiers { get; }

        /// <summary>
        /// Readonly for initonly fields and for literal const fields alike; the caller is not
        /// consulted.
        /// </summary>
        public override bool IsReadonly(RuntimeObject caller)
        {
            return Field.IsInitOnly || Field.IsLiteral;
        }

        public override bool IsConstant => Field.IsLiteral;

        /// <summary>
        /// For a static field, reflection ignores instance, so null is accepted.
        /// </summary>
        public override object GetValue(object instance)
        {
            return Field.GetValue(instance);
        }

        public override void SetValue(object instance, object value)
        {
            Field.SetValue(instance, value);
        }

        public ReflectionFieldInfo(RuntimeObject parent, System.Reflection.FieldInfo field) : base(parent)
        {
            Field = field;
            Type = this.ToType(field.FieldType);
            DeclaringType = this.ToType(field.DeclaringType);
            // Every field is reported as Public regardless of its .NET visibility; only static is
            // copied.
            Modifiers = field.IsStatic ? Modifiers.Public | Modifiers.Static : Modifiers.Public;
            this.AddToScope();
        }
    }
}

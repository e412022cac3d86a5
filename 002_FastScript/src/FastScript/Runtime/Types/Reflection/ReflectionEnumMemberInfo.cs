/*
 * Represents one enum member as a public static constant field whose type is the enum that owns
 * it, holding the boxed value it was created with.
 */
using System;

namespace FastScript.Runtime.Types
{
    internal class ReflectionEnumMemberInfo : FieldInfo
    {
        public override string Name { get; }
        public override TypeInfo Type => DeclaringType;
        public override TypeInfo DeclaringType => Parent as TypeInfo;
        public override Modifiers Modifiers => Modifiers.Public | Modifiers.Static;
        public override bool IsConstant => true;
        private readonly object _value;

        public override bool IsReadonly(RuntimeObject caller)
        {
            return true;
        }

        /// <summary>
        /// Returns the stored value; instance is ignored.
        /// </summary>
        public override object GetValue(object instance)
        {
            return _value;
        }

        /// <summary>
        /// Always throws NotSupportedException, since the member is constant and IsReadonly always
        /// returns true.
        /// </summary>
        public override void SetValue(object instance, object value)
        {
            throw new NotSupportedException();
        }

        public ReflectionEnumMemberInfo(RuntimeObject parent, string name, object value) : base(parent)
        {
            Name = name;
            _value = value;
            this.AddToScope();
        }
    }
}

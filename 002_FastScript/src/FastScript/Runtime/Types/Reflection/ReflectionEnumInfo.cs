/*
 * Wraps a .NET enum type, passing its underlying integral type to EnumInfo and creating one
 * constant member per enum name when Items initializes.
 */
using System;

namespace FastScript.Runtime.Types
{
    internal class ReflectionEnumInfo : EnumInfo
    {
        public Type EnumType { get; }

        public override string Name { get; }

        public override Modifiers Modifiers => Modifiers.Public;

        public override TypeInfo BaseType => this.ToType(typeof(Enum));

        public override Type UnderlyingSystemType => EnumType;

        private void Items_Init(object sender, EventArgs e)
        {
            // Names and values come back in the same order, so index i pairs each name with its
            // value; for an enum with A = 1 and B = 2, names[1] is B and values.GetValue(1) is 2.
            var names = EnumType.GetEnumNames();
            var values = EnumType.GetEnumValues();
            for (int i = 0; i < names.Length; i++)
            {
                new ReflectionEnumMemberInfo(this, names[i], values.GetValue(i));
            }
        }

        public ReflectionEnumInfo(RuntimeObject parent, Type enumType) : base(parent, enumType.GetEnumUnderlyingType())
        {
            if (!enumType.IsEnum)
            {
                throw new ArgumentException("Must be enum type", nameof(enumType));
            }
            EnumType = enumType;
            Name = EnumType.Name;
            this.AddToScope();
            Items.Init += Items_Init;
        }
    }
}

/*
 * Holds a fixed value that every evaluation returns unchanged, so it always reports itself
 * constant.
 */
#region Using Directives

using System;
using FastScript.Runtime.Types;

#endregion

namespace FastScript.Runtime.Expressions
{
    public class LiteralExpression : Expression
    {
        private readonly TypeInfo _type;
        public object Value { get; }

        public override TypeInfo Type
        {
            get
            {
                return _type;
            }
        }

        public override bool IsConstant
        {
            get
            {
                return true;
            }
        }

        public override object GetValue(DataContext context)
        {
            return Value;
        }

        public LiteralExpression(RuntimeObject parent, TypeInfo type, object value) : base(parent)
        {
            // The given type is used as is and is not checked against the value.
            _type = type;
            Value = value;
        }

        public LiteralExpression(RuntimeObject parent, object value) : base(parent)
        {
            Value = value;
            // The type comes from the runtime value: null gets TypeInfo.Null, while 5 gets the
            // type info mapped from System.Int32.
            _type = (value == null) ? TypeInfo.Null : RuntimeMixins.ToType(this, value.GetType());
        }
    }
}

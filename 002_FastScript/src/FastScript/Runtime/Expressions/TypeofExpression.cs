/*
 * Implements typeof: the System.Type is taken from the script type once, at construction. Every
 * evaluation returns that same object, typed as System.Type.
 */
#region Using Directives

using System;
using FastScript.Runtime.Types;

#endregion

namespace FastScript.Runtime.Expressions
{
    public class TypeofExpression: Expression
    {
        public Type NativeType{ get; }
        public override TypeInfo Type { get; }
        public override object GetValue(DataContext context)
        {
            return NativeType;
        }

        public TypeofExpression(RuntimeObject parent, Types.TypeInfo type) : base(parent)
        {
            Type = RuntimeMixins.ToType(this, typeof(Type));
            NativeType = type.UnderlyingSystemType;
        }
    }
}

/*
 * Script-side array type. It keeps the backing .NET array type for assignability while reporting
 * its own element type, rank and the interfaces it was given.
 */
using System;

namespace FastScript.Runtime.Types
{
    internal class WrappedArray : ScriptTypeInfo
    {
        private readonly TypeInfo _baseType;
        private readonly TypeInfo[] _interfaces;

        public override TypeInfo BaseType => _baseType;

        public TypeInfo ArrayType { get; }

        public TypeInfo ElementType { get; }

        public int Rank { get; }

        public override string Name { get; }

        public override bool IsArray => true;

        public override TypeInfo GetElementType()
        {
            return ElementType;
        }

        public override int GetArrayRank()
        {
            return Rank;
        }

        public override bool IsAssignableFrom(TypeInfo type)
        {
            // Assignability is decided by the backing .NET array type, not by the script element
            // type.
            return ArrayType.IsAssignableFrom(type);
        }

        public override TypeInfo[] GetInterfaces()
        {
            return _interfaces;
        }

        public WrappedArray(TypeInfo arrayType, TypeInfo elementType, int rank, TypeInfo[] interfaces) : base(arrayType, null, Modifiers.Public, false, false)
        {
            // The base type is always System.Array.
            _baseType = this.ToType(typeof(Array));
            ArrayType = arrayType;
            ElementType = elementType;
            Rank = rank;
            // Name is the element name followed by rank minus one commas in brackets, e.g. element
            // "Foo" gives "Foo[]" for rank 1 and "Foo[,]" for rank 2.
            Name = elementType.Name + "[" + new String(',', rank - 1) + "]";
            _interfaces = interfaces ?? Array.Empty<TypeInfo>();
        }
    }
}

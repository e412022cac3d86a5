/*
 * Stands in for a closed .NET generic type, or for an interface or nested type of one, when script
 * types are among its arguments. Runtime identity and most queries are forwarded to the wrapped
 * type, so values stay real .NET objects. Name, interfaces and generic arguments are the mapped
 * ones given at construction, and members are added as children afterwards.
 */
using System;

namespace FastScript.Runtime.Types
{
    internal class WrappedType : TypeInfo
    {
        private readonly TypeInfo _type;
        private readonly string _name;
        private readonly TypeInfo[] _interfaces;
        private readonly TypeInfo[] _genericArgs;

        /// <summary>
        /// Instances and reflection use the backing closed type.
        /// </summary>
        public override Type UnderlyingSystemType => _type.UnderlyingSystemType;

        public override TypeInfo BaseType => _type.BaseType;

        public override bool IsArray => _type.IsArray;

        public override bool IsPrimitive => _type.IsPrimitive;

        public override bool IsSystemObject => _type.IsSystemObject;

        public override bool IsValueType => _type.IsValueType;
        
        public override bool IsInterface => _type.IsInterface;

        public override TypeCode TypeCode => _type.TypeCode;

        public override string Name => _name;

        public override TypeInfo DeclaringType => _type.DeclaringType;

        public override Modifiers Modifiers => _type.Modifiers;

        public override bool IsGenericParameter => _type.IsGenericParameter;

        public override bool IsGenericType => _type.IsGenericType;

        public override bool ContainsGenericParameters => _type.ContainsGenericParameters;

        /// <summary>
        /// Array and generic construction go through the wrapped type, so their results carry none
        /// of this wrapper's mapping.
        /// </summary>
        public override TypeInfo MakeArrayType(int rank)
        {
            return _type.MakeArrayType(rank);
        }

        public override TypeInfo MakeGenericType(TypeInfo[] types)
        {
            return _type.MakeGenericType(types);
        }

        public override TypeInfo GetElementType()
        {
            return _type.GetElementType();
        }

        public override int GetArrayRank()
        {
            return _type.GetArrayRank();
        }

        public override TypeInfo GetGenericTypeDefinition()
        {
            return _type.GetGenericTypeDefinition();
        }

        /// <summary>
        /// Returns the mapped arguments, e.g. a script type where the backing type holds that
        /// type's system type.
        /// </summary>
        public override TypeInfo[] GetGenericArguments()
        {
            return _genericArgs;
        }

        public override TypeInfo[] GetInterfaces()
        {
            return _interfaces;
        }

        public WrappedType(TypeInfo type, string name, TypeInfo[] interfaces, TypeInfo[] genericArgs) : base(type)
        {
            _type = type;
            _name = name;
            // Null lists become empty arrays, so callers can iterate without null checks.
            _interfaces = interfaces ?? Array.Empty<TypeInfo>();
            _genericArgs = genericArgs ?? Array.Empty<TypeInfo>();
            // Attaches itself during construction, before any members are wrapped into it.
            this.AddToScope();
        }
    }
}

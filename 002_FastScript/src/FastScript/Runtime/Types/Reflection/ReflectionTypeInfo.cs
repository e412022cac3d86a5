/*
 * Wraps a .NET Type as a script TypeInfo. Simple facts are read straight from the Type. Base,
 * declaring, element and generic-definition types, generic arguments and interfaces are converted
 * on first request and cached. Members are not built in the constructor: InitItems runs when Items
 * raises Init. It creates wrappers for the nested types, fields, properties, events, methods and
 * constructors declared on this type, skipping those whose types cannot be converted.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace FastScript.Runtime.Types
{
    internal class ReflectionTypeInfo : TypeInfo
    {
        private readonly Type _type;
        private TypeInfo _baseType;
        private TypeInfo _declaringType;
        private TypeInfo _elementType;
        private TypeInfo _genericTypeDefinition;
        private TypeInfo[] _genericArguments;
        private TypeInfo[] _interfaces;

        public override string Name => _type.Name;

        public override Type UnderlyingSystemType => _type;

        public override TypeInfo BaseType
        {
            // Cached only once a non-null value is produced; a null conversion result is computed
            // again on each read.
            get => _baseType ?? (_baseType = this.ToType(_type.BaseType));
        }


        public override TypeInfo DeclaringType
        {
            get => _declaringType ?? (_declaringType = this.ToType(_type.DeclaringType));
        }

        public override Modifiers Modifiers { get; }
        public override bool IsArray => _type.IsArray;
        public override bool IsPrimitive => _type.IsPrimitive;
        public override bool IsSystemObject => _type == typeof(object);
        public override bool IsValueType => _type.IsValueType;
        public override bool IsInterface => _type.IsInterface;
        public override bool IsGenericParameter => _type.IsGenericParameter;
        public override bool IsGenericType => _type.IsGenericType;
        public override bool ContainsGenericParameters => _type.ContainsGenericParameters;


        public override bool IsNullable { get; }
        public override TypeInfo GetNullableUnderlyingType()
        {
            return this.ToType(Nullable.GetUnderlyingType(_type));
        }

        public override TypeCode TypeCode { get; }


        /// <summary>
        /// Any script-defined type can be assigned to object; every other case goes to the base
        /// rule.
        /// </summary>
        public override bool IsAssignableFrom(TypeInfo type)
        {
            if (type is ScriptTypeInfo && (UnderlyingSystemType == typeof(object)))
                return true;
            return base.IsAssignableFrom(type);
        }

        public override TypeInfo MakeArrayType(int rank)
        {
            // Rank 1 calls the parameterless MakeArrayType to get a vector like int[], because
            // MakeArrayType(1) would give the distinct multidimensional type int[*].
            return this.ToType(rank == 1 ? _type.MakeArrayType() : _type.MakeArrayType(rank));
        }

        public override TypeInfo MakeGenericType(TypeInfo[] types)
        {
            return GenericHelper.MakeGenericType(this, types);
        }

        public override TypeInfo GetElementType()
        {
            return _elementType ?? (_elementType = this.ToType(_type.GetElementType()));
        }

        public override int GetArrayRank()
        {
            return _type.GetArrayRank();
        }

        public override TypeInfo GetGenericTypeDefinition()
        {
            return _genericTypeDefinition ?? (_genericTypeDefinition = this.ToType(_type.GetGenericTypeDefinition()));
        }


        /// <summary>
        /// Converted once and cached; a non-generic type returns an empty array.
        /// </summary>
        public override TypeInfo[] GetGenericArguments()
        {
            if (_genericArguments == null)
            {
                var args = _type.GetGenericArguments();
                _genericArguments = new TypeInfo[args.Length];
                for (int i = 0; i < args.Length; i++)
                {
                    _genericArguments[i] = this.ToType(args[i]);
                }
            }

            return _genericArguments;
        }

        public override TypeInfo[] GetInterfaces()
        {
            if (_interfaces == null)
            {
                var intfs = _type.GetInterfaces();
                _interfaces = new TypeInfo[intfs.Length];
                for (int i = 0; i < intfs.Length; i++)
                {
                    _interfaces[i] = this.ToType(intfs[i]);
                }
            }
            return _interfaces;
        }

        private void InitItems(object sender, EventArgs e)
        {
            // Nullable<T> types get their members from NullableHelper instead of from reflection.
            if (IsNullable)
            {
                NullableHelper.AddMembers(this);
            }
            else
            {
                var typeSystem = this.TypeSystem();
                // DeclaredOnly leaves out inherited members, so only what this type itself
                // declares is wrapped; non-public members are excluded as well.
                const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
                foreach (var nested in _type.GetNestedTypes(flags))
                {
                    // Nested enums get the enum wrapper, which rejects non-enum types; every other
                    // nested type gets a ReflectionTypeInfo with this type as parent.
                    if (nested.IsEnum)
                    {
                        new ReflectionEnumInfo(this, nested);
                    }
                    else
                    {
                        new ReflectionTypeInfo(this, nested);
                    }
                }

                foreach (var field in _type.GetFields(flags))
                {
                    if (typeSystem.CheckMember(field))
                    {
                        new ReflectionFieldInfo(this, field);
                    }
                }
                foreach (var property in _type.GetProperties(flags))
                {
                    if (typeSystem.CheckMember(property))
                    {
                        new ReflectionPropertyInfo(this, property);
                    }
                }
                // Events are wrapped without a CheckMember test.
                foreach (var evt in _type.GetEvents(flags))
                {
                    new ReflectionEventInfo(this, evt);
                }
                foreach (var method in _type.GetMethods(flags))
                {
                    // Special-name methods such as property accessors and event add and remove
                    // methods are skipped because properties and events are wrapped above, but
                    // operator methods like op_Addition are kept.
                    if (!method.IsSpecialName || method.Name.StartsWith("op_"))
                    {
                        if (typeSystem.CheckMember(method))
                        {
                            new ReflectionMethodInfo(this, method);
                        }
                    }
                }

                // Tracks whether a parameterless constructor passed CheckMember.
                var hasDefault = false;
                foreach (var ctor in _type.GetConstructors(flags))
                {
                    if (typeSystem.CheckMember(ctor))
                    {
                        var newCtor = new ReflectionConstructorInfo(this, ctor);
                        if (newCtor.Parameters.Count == 0)
                            hasDefault = true;
                    }
                }

                // A struct with, say, only an (int x) constructor has no parameterless constructor
                // in reflection, so a ReflectionValueTypeDefaultConstructor is added for it.
                if (_type.IsValueType && !hasDefault)
                {
                    new ReflectionValueTypeDefaultConstructor(this);
                }
            }
        }

        public ReflectionTypeInfo(RuntimeObject parent, Type type) : base(parent)
        {
            _type = type;
            // True only for a closed Nullable<T> such as int?; Nullable.GetUnderlyingType returns
            // null for other types, including the open Nullable<>.
            IsNullable = Nullable.GetUnderlyingType(type) != null;
            TypeCode = Type.GetTypeCode(type);
            Modifiers = Modifiers.Public;
            // A C# static class is both abstract and sealed in metadata, so it gets both flags.
            if (type.IsAbstract)
            {
                Modifiers |= Modifiers.Abstract;
            }
            if (type.IsSealed)
            {
                Modifiers |= Modifiers.Sealed;
            }
            this.AddToScope();
            Items.Init += InitItems;
            // Types carrying ExtensionAttribute, which C# places on classes that declare extension
            // methods, are registered in the type system's Extensions.
            if (type.IsDefined(typeof(ExtensionAttribute), inherit: false))
            {
                this.TypeSystem().Extensions.Add(this);
            }
        }
    }
}

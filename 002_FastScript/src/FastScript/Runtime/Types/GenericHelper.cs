/*
 * Builds closed generic types and methods, and wraps the result when any type argument comes from
 * script. MakeGenericType and MakeGenericMethod first close the real .NET generic over each
 * argument's underlying system type, and return that plain result when no argument is a
 * ScriptTypeInfo or WrappedType. Otherwise a TypeMap pairs each open generic parameter with its
 * argument. MapType then walks the open and closed definitions side by side, so the wrapper's
 * members, interfaces and generic arguments report script types while calls still reach the closed
 * .NET members. Wrappers are looked up by name among the parent's existing WrappedType items
 * before a new one is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FastScript.Runtime.Types
{
    internal static class GenericHelper
    {
        #region Private methods

        /// <summary>
        /// Converts each argument to its UnderlyingSystemType, so a script type contributes the
        /// .NET type that backs it; reflection's MakeGenericType and MakeGenericMethod need these
        /// system types.
        /// </summary>
        private static Type[] GetTypeArguments(TypeInfo[] genericArguments)
        {
            var args = new Type[genericArguments.Length];
            for (var i = 0; i < genericArguments.Length; i++)
            {
                args[i] = genericArguments[i].UnderlyingSystemType;
            }
            return args;
        }

        /// <summary>
        /// Closes the open generic's system type over the arguments' system types and converts the
        /// result back through the open generic's ToType, so the returned TypeInfo carries no
        /// script arguments.
        /// </summary>
        private static TypeInfo MakeClosedGeneric(TypeInfo openGeneric, TypeInfo[] genericArguments)
        {
            var systemType = openGeneric.UnderlyingSystemType.MakeGenericType(GetTypeArguments(genericArguments));
            return openGeneric.ToType(systemType);
        }

        /// <summary>
        /// True when at least one argument is a ScriptTypeInfo or WrappedType; an empty array gives
        /// false, so the plain closed type is used.
        /// </summary>
        private static bool HasScriptTypes(TypeInfo[] types)
        {
            return types.Where(x => x is ScriptTypeInfo || x is WrappedType).Any();
        }

        /// <summary>
        /// Builds the wrapper name from the arguments' full names, e.g. arguments with FullName "A"
        /// and "B.C" give "&lt;A,B.C&gt;"; MakeWrappedType also uses this string as its lookup key.
        /// </summary>
        private static string GetGenericTypeName(TypeInfo[] genericArguments)
        {
            return "<" + string.Join(",", genericArguments.Select(x => x.FullName)) + ">";
        }

        /// <summary>
        /// Names a nested or member open generic from its own generic arguments after mapping them,
        /// so a type written with an outer parameter gets a name in the same form as the wrapper
        /// for its script argument.
        /// </summary>
        private static string GetGenericTypeName(TypeInfo openType, TypeMap typeMap)
        {
            return GetGenericTypeName(MapArguments(openType.GetGenericArguments(), typeMap));
        }

        #region TypeMap

        /// <summary>
        /// Lookup from an open generic parameter to the type argument supplied for it; Get returns
        /// null instead of throwing for types that are not in the map.
        /// </summary>
        private class TypeMap
        {
            private readonly Dictionary<TypeInfo, TypeInfo> _types;

            public void Add(TypeInfo openType, TypeInfo closedType)
            {
                // Dictionary.Add throws on a repeated open type, so each parameter can be mapped
                // only once.
                _types.Add(openType, closedType);
            }

            public TypeInfo Get(TypeInfo openType)
            {
                TypeInfo type;
                return _types.TryGetValue(openType, out type) ? type : null;
            }

            public TypeMap()
            {
                _types = new Dictionary<TypeInfo, TypeInfo>();
            }
        }

        /// <summary>
        /// Pairs parameters and arguments by position; the counts must match, or an
        /// ArgumentException is thrown before any entry is added.
        /// </summary>
        private static TypeMap CreateTypeMap(TypeInfo[] genericParameters, TypeInfo[] genericArguments)
        {
            if (genericParameters.Length != genericArguments.Length)
            {
                throw new ArgumentException(nameof(genericArguments));
            }

            var typeMap = new TypeMap();
            for (var i = 0; i < genericParameters.Length; i++)
            {
                typeMap.Add(genericParameters[i], genericArguments[i]);
            }
            return typeMap;
        }

        #endregion

        #region MapType

        /// <summary>
        /// Chooses the type a wrapped member should report for a type taken from the open
        /// definition, given the matching type from the closed definition.
        /// </summary>
        private static TypeInfo MapType(TypeInfo openType, TypeInfo closedType, TypeMap typeMap)
        {
            // Equal types mean no generic parameter was involved at this position, so the closed
            // type is already correct.
            if (openType == closedType)
            {
                return closedType;
            }

            // A bare generic parameter maps straight to its argument, e.g. T with the map T→Foo
            // yields Foo.
            var mappedType = typeMap.Get(openType);
            if (mappedType != null)
            {
                return mappedType;
            }

            if (openType.ContainsGenericParameters)
            {
                // A constructed type that still uses parameters, such as a member typed
                // IEnumerable<T>, gets its own wrapper under the closed type, named from its
                // mapped arguments.
                if (openType.IsGenericType)
                {
                    var typeName = GetGenericTypeName(openType, typeMap);
                    if (openType.IsInterface)
                    {
                        return MakeWrappedInterface(closedType, typeName, openType, closedType, typeMap);
                    }
                    else
                    {
                        return MakeWrappedType(closedType, typeName, openType, closedType, typeMap);
                    }
                }

                // Arrays are rebuilt only when the element is a parameter mapped to a
                // ScriptTypeInfo, e.g. T[] with T→Foo becomes a script array of Foo with the same
                // rank; every other array falls through to the closed type.
                if (openType.IsArray)
                {
                    var elementType = typeMap.Get(openType.GetElementType());
                    if (elementType is ScriptTypeInfo)
                    {
                        return ArrayHelper.MakeArrayType(elementType, openType.GetArrayRank());
                    }
                }
            }

            return closedType;
        }

        /// <summary>
        /// Replaces each argument found in the map and keeps the rest, e.g. [T, int] with T→Foo
        /// gives [Foo, int].
        /// </summary>
        private static TypeInfo[] MapArguments(TypeInfo[] genericArguments, TypeMap typeMap)
        {
            var mappedTypes = new TypeInfo[genericArguments.Length];
            for (var i = 0; i < genericArguments.Length; i++)
            {
                var type = genericArguments[i];
                mappedTypes[i] = typeMap.Get(type) ?? type;
            }
            return mappedTypes;
        }

        /// <summary>
        /// Copies the open member's parameters onto the wrapper in order, taking name, params flag,
        /// modifier and default value from the open parameter and mapping only the type; closed
        /// parameters are matched by index.
        /// </summary>
        private static void MapParameters(ParameterizedMember mappedMember, ParameterizedMember openMember, ParameterizedMember closedMember, TypeMap typeMap)
        {
            for (var i = 0; i < openMember.Parameters.Count; i++)
            {
                var parameter = openMember.Parameters[i];
                var type = parameter.Type;
                var closedType = closedMember.Parameters[i].Type;
                mappedMember.Parameters.Add(new Parameter(mappedMember,
                    parameter.Name,
                    MapType(type, closedType, typeMap),
                    parameter.IsParamArray,
                    parameter.Modifier,
                    parameter.HasDefaultValue,
                    parameter.DefaultValue));
            }
        }

        /// <summary>
        /// Maps each generic argument of the open type against the argument at the same position in
        /// the closed type, so the wrapper reports script types in place of parameters.
        /// </summary>
        private static TypeInfo[] MapGenericArguments(TypeInfo openGeneric, TypeInfo closedGeneric, TypeMap typeMap)
        {
            var openTypes = openGeneric.GetGenericArguments();
            var closedTypes = closedGeneric.GetGenericArguments();
            var mappedTypes = new TypeInfo[openTypes.Length];
            for (var i = 0; i < openTypes.Length; i++)
            {
                mappedTypes[i] = MapType(openTypes[i], closedTypes[i], typeMap);
            }
            return mappedTypes;
        }

        /// <summary>
        /// Builds the wrapper's interface list in the open type's interface order.
        /// </summary>
        private static TypeInfo[] MapInterfaces(TypeInfo openGeneric, TypeInfo closedGeneric, TypeMap typeMap)
        {
            var openInterfaces = openGeneric.GetInterfaces();
            var closedInterfaces = closedGeneric.GetInterfaces();
            var mappedInterfaces = new TypeInfo[openInterfaces.Length];
            for (var i = 0; i < openInterfaces.Length; i++)
            {
                var openInterface = openInterfaces[i];
                // The closed counterpart is found by Name, not by position; when both sides are
                // the same interface it is reused, otherwise a wrapper is made under the closed
                // interface.
                var closedInterface = closedInterfaces.FirstOrDefault(x => x.Name == openInterface.Name);

                if (openInterface == closedInterface)
                {
                    mappedInterfaces[i] = closedInterface;
                }
                else
                {
                    var typeName = GetGenericTypeName(openInterface, typeMap);
                    mappedInterfaces[i] = MakeWrappedInterface(closedInterface, typeName, openInterface, closedInterface, typeMap);
                }
            }
            return mappedInterfaces;
        }

        #endregion

        /// <summary>
        /// Secondary sort key that separates overloads, e.g. parameters x and y give "x,y";
        /// anything that is not a ParameterizedMember arrives as null and sorts under an empty
        /// string.
        /// </summary>
        private static string ParameterNamesToString(ParameterizedMember m)
        {
            return m == null ? "" : string.Join(",", m.Parameters.Select(x => x.Name));
        }

        /// <summary>
        /// Pairs every member of the open definition with a member of the closed type and creates a
        /// matching wrapper under parent. Both lists are sorted by name and then by parameter
        /// names, so the pairs line up by index only if the closed list holds the same members.
        /// </summary>
        private static void WrapMembers(TypeInfo parent, TypeInfo openGeneric, TypeInfo closedGeneric, TypeMap typeMap)
        {
            var openMembers = openGeneric.Items.OrderBy(x => x.Name).ThenBy(x => ParameterNamesToString(x as ParameterizedMember)).ToArray();
            // WrappedType items are left out because wrappers are stored as items of the closed
            // type, and counting them would shift the pairing.
            var closedMembers = closedGeneric.Items.Where(x => !(x is WrappedType)).OrderBy(x => x.Name).ThenBy(x => ParameterNamesToString(x as ParameterizedMember)).ToArray();

            for (var i = 0; i < openMembers.Length; i++)
            {
                var openMember = openMembers[i];
                var closedMember = closedMembers[i];
                {
                    var openField = openMember as FieldInfo;
                    if (openField != null)
                    {
                        var closedField = closedMember as FieldInfo;
                        if (closedField != null)
                        {
                            new WrappedField(parent, closedField, MapType(openField.Type, closedField.Type, typeMap));
                            continue;
                        }
                    }
                }
                {
                    var openProperty = openMember as PropertyInfo;
                    if (openProperty != null)
                    {
                        var closedProperty = closedMember as PropertyInfo;
                        if (closedProperty != null)
                        {
                            MapParameters(new WrappedProperty(parent, closedProperty, MapType(openProperty.Type, closedProperty.Type, typeMap)), openProperty, closedProperty, typeMap);
                            continue;
                        }
                    }
                }
                {
                    var openMethod = openMember as MethodInfo;
                    if (openMethod != null)
                    {
                        var closedMethod = closedMember as MethodInfo;
                        if (closedMethod != null)
                        {
                            MapParameters(new WrappedMethod(parent, closedMethod, MapType(openMethod.ReturnType, closedMethod.ReturnType, typeMap)), openMethod, closedMethod, typeMap);
                            continue;
                        }
                    }
                }
                {
                    var openConstructor = openMember as ConstructorInfo;
                    if (openConstructor != null)
                    {
                        var closedConstructor = closedMember as ConstructorInfo;
                        if (closedConstructor != null)
                        {
                            // The constructor's return type is the wrapper itself, so constructing
                            // an instance is typed as the script-facing type.
                            MapParameters(new WrappedConstructor(parent, closedConstructor, parent), openConstructor, closedConstructor, typeMap);
                            continue;
                        }
                    }
                }
                {
                    var openType = openMember as TypeInfo;
                    if (openType != null)
                    {
                        var closedType = closedMember as TypeInfo;
                        if (closedType != null)
                        {
                            // A nested type keeps its own name and is wrapped recursively with the
                            // same map.
                            MakeWrappedTypeInternal(parent, openType.Name, openType, closedType, typeMap);
                            continue;
                        }
                    }
                }

                // Reached when the paired members are of different kinds, or of a kind none of the
                // blocks above handles.
                throw new Exception($"Error while trying to make a wrapper for generic type {closedGeneric}");
            }
        }

        private static TypeInfo MakeWrappedTypeInternal(TypeInfo parent, string typeName, TypeInfo openGeneric, TypeInfo closedGeneric, TypeMap typeMap)
        {
            // The wrapper is created before its members are wrapped, because it must already exist
            // to be their parent.
            var wrapped = new WrappedType(parent, typeName, MapInterfaces(openGeneric, closedGeneric, typeMap), MapGenericArguments(openGeneric, closedGeneric, typeMap));
            WrapMembers(wrapped, openGeneric, closedGeneric, typeMap);
            return wrapped;
        }

        /// <summary>
        /// Reuses a WrappedType already present among parent's items with this name, and builds a
        /// new wrapper only on a miss, which keeps one wrapper per name under each parent.
        /// </summary>
        private static TypeInfo MakeWrappedType(TypeInfo parent, string typeName, TypeInfo openGeneric, TypeInfo closedGeneric, TypeMap typeMap)
        {
            return parent.Items.OfType<WrappedType>().Where(x => x.Name == typeName).FirstOrDefault() ??
                MakeWrappedTypeInternal(parent, typeName, openGeneric, closedGeneric, typeMap);
        }

        private static TypeInfo MakeWrappedInterfaceInternal(TypeInfo parent, string typeName, TypeInfo openInterface, TypeInfo closedInterface, TypeMap typeMap)
        {
            var wrapped = new WrappedType(parent, typeName, MapInterfaces(openInterface, closedInterface, typeMap), MapGenericArguments(openInterface, closedInterface, typeMap));
            WrapMembers(wrapped, openInterface, closedInterface, typeMap);
            return wrapped;
        }

        /// <summary>
        /// Same lookup-then-build rule as MakeWrappedType, used when the open type is an interface.
        /// </summary>
        private static TypeInfo MakeWrappedInterface(TypeInfo parent, string typeName, TypeInfo openInterface, TypeInfo closedInterface, TypeMap typeMap)
        {
            return parent.Items.OfType<WrappedType>().Where(x => x.Name == typeName).FirstOrDefault() ??
                MakeWrappedInterfaceInternal(parent, typeName, openInterface, closedInterface, typeMap);
        }

        #endregion

        /// <summary>
        /// Entry point for closing a generic type. The wrapper for script arguments is stored under
        /// the closed .NET type and named from the arguments, e.g. "&lt;A&gt;" for one argument
        /// with FullName "A", so a later request with the same arguments finds it again.
        /// </summary>
        public static TypeInfo MakeGenericType(TypeInfo openGeneric, TypeInfo[] genericArguments)
        {
            var closedGeneric = MakeClosedGeneric(openGeneric, genericArguments);

            if (!HasScriptTypes(genericArguments))
            {
                return closedGeneric;
            }

            return MakeWrappedType(closedGeneric,
                    GetGenericTypeName(genericArguments),
                    openGeneric,
                    closedGeneric,
                    CreateTypeMap(openGeneric.GetGenericArguments(), genericArguments));
        }

        /// <summary>
        /// Closes a reflected generic method; when script types are involved it returns a
        /// WrappedMethod whose return and parameter types are mapped through the method's own
        /// generic parameters.
        /// </summary>
        public static MethodInfo MakeGenericMethod(ReflectionMethodInfo openGeneric, TypeInfo[] genericArguments)
        {
            var closedGenericMethod = openGeneric.Method.MakeGenericMethod(GetTypeArguments(genericArguments));
            // Reuses an existing ReflectionMethodInfo item of the open method whose reflected
            // method equals the closed one; otherwise a new one is created with the open method as
            // its parent.
            var closedMethod = openGeneric.Items.OfType<ReflectionMethodInfo>().Where(x => x.Method == closedGenericMethod).FirstOrDefault();
            if (closedMethod == null)
            {
                closedMethod = new ReflectionMethodInfo(openGeneric, closedGenericMethod);
            }

            if (!HasScriptTypes(genericArguments))
            {
                return closedMethod;
            }

            {
                var typeMap = CreateTypeMap(openGeneric.GetGenericArguments(), genericArguments);
                // The wrapper's parent is the closed method, and a new wrapper is built on every
                // call with script arguments.
                var wrapped = new WrappedMethod(closedMethod, closedMethod, MapType(openGeneric.ReturnType, closedMethod.ReturnType, typeMap));
                MapParameters(wrapped, openGeneric, closedMethod, typeMap);
                return wrapped;
            }
        }
    }
}

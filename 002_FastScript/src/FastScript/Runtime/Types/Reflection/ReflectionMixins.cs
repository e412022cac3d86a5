/*
 * Helpers that turn reflection parameter lists into script Parameter objects and decide whether a
 * reflected member can be exposed. A CheckMember overload returns false once any type the member
 * needs converts to TypeInfo.Missing, after stripping by-ref.
 */
using System;
using System.Reflection;

namespace FastScript.Runtime.Types
{
    internal static class ReflectionMixins
    {
        public static Parameter[] GetParameters(this RuntimeObject obj, System.Reflection.ParameterInfo[] parameters)
        {
            var result = new Parameter[parameters.Length];

            for (int i = 0; i < parameters.Length; i++)
            {
                var param = parameters[i];
                var paramType = param.ParameterType;
                var paramMod = ParameterModifier.None;
                // By-ref parameters are unwrapped to their element type. For out int x the type
                // Int32& becomes Int32, and the modifier first becomes Ref (IsIn is false) and
                // then Out below; in parameters get In.
                if (paramType.IsByRef)
                {
                    paramMod = param.IsIn ? ParameterModifier.In : ParameterModifier.Ref;
                    paramType = paramType.GetElementType();
                }
                if (param.IsOut)
                {
                    paramMod = ParameterModifier.Out;
                }
                // A parameter counts as a params array only when its type is an array and it
                // carries ParamArrayAttribute; default values are passed through as reflection
                // reports them.
                result[i] = new Parameter(obj, param.Name,
                    obj.ToType(paramType), paramType.IsArray && param.IsDefined(typeof(ParamArrayAttribute), true),
                    paramMod,
                    param.HasDefaultValue, param.DefaultValue);
            }
            return result;
        }

        static bool CheckParameters(TypeSystem typeSystem, System.Reflection.ParameterInfo[] parameters)
        {
            // A null or empty list has nothing to reject, so it passes.
            if (parameters == null || parameters.Length == 0) return true;
            foreach (var pi in parameters)
            {
                var paramType = pi.ParameterType;
                if (paramType.IsByRef)
                {
                    paramType = paramType.GetElementType();
                }
                if (typeSystem.ToType(paramType) == TypeInfo.Missing) return false;
            }
            return true;
        }

        public static bool CheckMember(this TypeSystem typeSystem, System.Reflection.FieldInfo field)
        {
            if (typeSystem.ToType(field.FieldType) == TypeInfo.Missing)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Indexer parameters are checked too, so an indexer is kept only when its value type and
        /// every index type convert.
        /// </summary>
        public static bool CheckMember(this TypeSystem typeSystem, System.Reflection.PropertyInfo property)
        {
            if (typeSystem.ToType(property.PropertyType) == TypeInfo.Missing)
            {
                return false;
            }
            if (!CheckParameters(typeSystem, property.GetIndexParameters()))
            {
                return false;
            }
            return true;
        }

        public static bool CheckMember(this TypeSystem typeSystem, System.Reflection.MethodInfo method)
        {
            if (typeSystem.ToType(method.ReturnType) == TypeInfo.Missing)
            {
                return false;
            }
            if (!CheckParameters(typeSystem, method.GetParameters()))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A constructor is rejected when its declaring type itself converts to TypeInfo.Missing,
        /// in addition to any parameter type that does.
        /// </summary>
        public static bool CheckMember(this TypeSystem typeSystem, System.Reflection.ConstructorInfo ctor)
        {
            if (typeSystem.ToType(ctor.DeclaringType) == TypeInfo.Missing)
            {
                return false;
            }
            if (!CheckParameters(typeSystem, ctor.GetParameters()))
            {
                return false;
            }
            return true;
        }
    }
}

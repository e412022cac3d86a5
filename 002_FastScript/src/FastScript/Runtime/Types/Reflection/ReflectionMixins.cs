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
                var fsParamType = param.ParameterType;
                var paramMod = ParameterModifier.None;
                if (fsParamType.IsByRef)
                {
                    paramMod = param.IsIn ? ParameterModifier.In : ParameterModifier.Ref;
                    fsParamType = fsParamType.GetElementType();
                }
                if (param.IsOut)
                {
                    paramMod = ParameterModifier.Out;
                }
                result[i] = new Parameter(obj, param.Name,
                    obj.ToType(fsParamType), fsParamType.IsArray && param.IsDefined(typeof(ParamArrayAttribute), true),
                    paramMod,
                    param.HasDefaultValue, param.DefaultValue);
            }
            return result;
        }

        static bool CheckParameters(TypeSystem typeSystem, System.Reflection.ParameterInfo[] parameters)
        {
            if (parameters == null || parameters.Length == 0) return true;
            foreach (var pi in parameters)
            {
                var fsParamType = pi.ParameterType;
                if (fsParamType.IsByRef)
                {
                    fsParamType = fsParamType.GetElementType();
                }
                var type = typeSystem.ToType(fsParamType);
                if (type == TypeInfo.Missing) return false;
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

/*
 * Gives nullable value types in the script runtime their Nullable<T> members. A nullable value is
 * modelled as an object that is either null or the underlying value. AddMembers attaches two
 * constructors, the HasValue and Value properties, Equals and ToString to a nullable TypeInfo.
 * Each member attaches itself in its own constructor, so the created objects are not kept.
 * MakeNullableType builds the TypeInfo for Nullable<T> from a .NET value type.
 */
using System;

namespace FastScript.Runtime.Types
{
    public static class NullableHelper
    {
        /// <summary>
        /// Message used when Value is read while no value is held.
        /// </summary>
        internal static string SNullableMustHaveValue = "Nullable object must have a value";

        #region NullableConstructorBase

        /// <summary>
        /// Shared base for the two constructors; it reports the nullable type as both the return
        /// type and the declaring type.
        /// </summary>
        private abstract class NullableConstructorBase : ConstructorInfo, IDataContextOwner
        {
            private TypeInfo _type;
            private int _slotCount;

            public override TypeInfo ReturnType => _type;
            
            public override string Name => ".ctor";

            public override TypeInfo DeclaringType => _type;

            public override Modifiers Modifiers => Modifiers.Public;
         
            /// <summary>
            /// Hands out local slot indices 0, 1, 2 and so on, one per call.
            /// </summary>
            int IDataContextOwner.AddSlot(RuntimeObject obj)
            {
                return _slotCount++;
            }

            public NullableConstructorBase(TypeInfo parent) : base(parent)
            {
                _type = parent;
                // Attaching during construction is why AddMembers can discard the new instance.
                this.AddToScope();
            }
        }

        /// <summary>
        /// new T?() with no value is represented as null.
        /// </summary>
        private class NullableDefaultConstructor : NullableConstructorBase
        {
            public override object Invoke(object[] args)
            {
                return null;
            }

            public override object Invoke(DataContext callingContext, Expression[] args)
            {
                return null;
            }

            public NullableDefaultConstructor(TypeInfo parent) : base(parent)
            {
            }
        }

        /// <summary>
        /// new T?(x) is represented by the value itself, so the single argument is returned
        /// unchanged.
        /// </summary>
        private class NullableConstructor : NullableConstructorBase
        {
            public override object Invoke(object[] args)
            {
                return args[0];
            }

            public override object Invoke(DataContext callingContext, Expression[] args)
            {
                return args[0].GetValue(callingContext);
            }

            public NullableConstructor(TypeInfo parent) : base(parent)
            {
                // The parameter is typed as the underlying T, e.g. int for Nullable<int>.
                Parameters.Add(new Parameter(this, "p", Nullable.GetUnderlyingType(parent.UnderlyingSystemType), false, ParameterModifier.None, false, null));
            }
        }

        #endregion

        #region NullablePropertyBase

        /// <summary>
        /// Read-only property of a nullable value; both GetValue overloads ignore index arguments
        /// and pass the instance to the single abstract getter.
        /// </summary>
        private abstract class NullablePropertyBase : PropertyInfo
        {
            public override TypeInfo Type { get; }

            public override string Name { get; }

            public override TypeInfo DeclaringType => Parent as TypeInfo;

            public override Modifiers Modifiers => Modifiers.Public;

            public override bool IsReadonly(RuntimeObject caller)
            {
                return true;
            }

            protected abstract object GetValue(object instance);

            public override object GetValue(object instance, object[] args)
            {
                return GetValue(instance);
            }

            public override object GetValue(object instance, DataContext callingContext, Expression[] args)
            {
                return GetValue(instance);
            }

            public override void SetValue(object instance, object value, object[] args)
            {
                throw new NotImplementedException();
            }

            public override void SetValue(object instance, object value, DataContext callingContext, Expression[] args)
            {
                throw new NotImplementedException();
            }

            protected NullablePropertyBase(TypeInfo parent, string name, Type type) : base(parent)
            {
                Name = name;
                Type = this.ToType(type);
                this.AddToScope();
            }
        }

        private class NullableHasValueProperty : NullablePropertyBase
        {
            protected override object GetValue(object instance)
            {
                // A nullable holds a value exactly when the instance is not null.
                return instance != null;
            }

            public NullableHasValueProperty(TypeInfo parent) : base(parent, "HasValue", typeof(bool))
            {
            }
        }

        private class NullableValueProperty : NullablePropertyBase
        {
            protected override object GetValue(object instance)
            {
                // Returns the held value, or throws InvalidOperationException with
                // SNullableMustHaveValue when there is none.
                return instance ?? throw new InvalidOperationException(SNullableMustHaveValue);
            }

            /// <summary>
            /// Value is typed as the nullable's underlying T.
            /// </summary>
            public NullableValueProperty(TypeInfo parent) : base(parent, "Value", Nullable.GetUnderlyingType(parent.UnderlyingSystemType))
            {
            }
        }

        #endregion

        #region NullableEqualsMethod

        /// <summary>
        /// Equals(object) for nullables, using object.Equals, so two empty values are equal and an
        /// empty value never equals a held one.
        /// </summary>
        private class NullableEqualsMethod : CustomMethod
        {
            public override Modifiers Modifiers => Modifiers.Public;

            public override object Invoke(object instance, object[] args)
            {
                return object.Equals(instance, args[0]);
            }

            public override object Invoke(object instance, DataContext callingContext, Expression[] args)
            {
                return object.Equals(instance, args[0].GetValue(callingContext));
            }

            public NullableEqualsMethod(TypeInfo parent) : base(parent, "Equals", typeof(bool), new TypeInfo[] { parent.ToType(typeof(object)) })
            {
            }
        }

        #endregion

        #region NullableToStringMethod

        private class NullableToStringMethod : CustomMethod
        {
            public override Modifiers Modifiers => Modifiers.Public;

            public override object Invoke(object instance, object[] args)
            {
                // An empty nullable prints as an empty string, as Nullable<T>.ToString does.
                return instance?.ToString() ?? "";
            }

            public override object Invoke(object instance, DataContext callingContext, Expression[] args)
            {
                return instance?.ToString() ?? "";
            }

            public NullableToStringMethod(TypeInfo parent) : base(parent, "ToString", typeof(string), null)
            {
            }
        }

        #endregion

        /// <summary>
        /// Adds the six members. The type must be a nullable type, because the one-argument
        /// constructor and the Value property read its underlying type through
        /// Nullable.GetUnderlyingType.
        /// </summary>
        internal static void AddMembers(TypeInfo type)
        {
            new NullableDefaultConstructor(type);
            new NullableConstructor(type);
            new NullableHasValueProperty(type);
            new NullableValueProperty(type);
            new NullableEqualsMethod(type);
            new NullableToStringMethod(type);
        }

        /// <summary>
        /// Returns null when no Nullable&lt;T&gt; can be formed: for script types, script enums,
        /// reference types, already-nullable types and void. For example, int gives the TypeInfo
        /// for Nullable&lt;int&gt;.
        /// </summary>
        public static TypeInfo MakeNullableType(this TypeInfo type)
        {
            if (type is ScriptTypeInfo || type is ScriptEnumInfo || !type.IsValueType || type.IsNullable || type.IsVoid)
            {
                return null;
            }

            var systemType = typeof(Nullable<>).MakeGenericType(type.UnderlyingSystemType);
            return type.ToType(systemType);
        }
    }
}

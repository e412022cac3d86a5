/*
 * Exposes a .NET property or indexer to scripts. Index parameters become Parameters, and the
 * getter and setter are wrapped as ReflectionMethodInfo objects. Each read or write fills a fresh
 * DataContext with the index arguments before calling the reflected accessor.
 */
using System.Reflection;

namespace FastScript.Runtime.Types
{
    internal class ReflectionPropertyInfo : FastScript.Runtime.Types.PropertyInfo, IDataContextOwner, IInterfaceMember
    {
        private int _slotCount;

        /// <summary>
        /// Gets the underlined <see cref="System.Reflection.PropertyInfo"/>
        /// </summary>
        public System.Reflection.PropertyInfo Property { get; }

        public override string Name { get; }

        public override TypeInfo Type { get; }

        public override TypeInfo DeclaringType { get; }

        public override Modifiers Modifiers { get; }

        /// <summary>
        /// Based only on CanWrite; caller is not consulted.
        /// </summary>
        public override bool IsReadonly(RuntimeObject caller)
        {
            return !Property.CanWrite;
        }

        SignatureResult IInterfaceMember.IsSameSignature(IInterfaceMember other)
        {
            return IsSameSignature(other as PropertyInfo);
        }

        int IDataContextOwner.AddSlot(RuntimeObject obj)
        {
            return _slotCount++;
        }

        private DataContext CreateContext()
        {
            return new DataContext(null, this, _slotCount, false);
        }


        public override object GetValue(object instance, object[] args)
        {
            var context = CreateContext();
            SetParameters(context, args);

            // Index values are passed only for indexers and a plain property gets null; because
            // SetParameters throws on a count mismatch, args must then be null or empty.
            return Property.GetValue(instance, BindingFlags.DoNotWrapExceptions, null, Parameters.Count > 0 ? context.Data : null, null);
        }

        public override object GetValue(object instance, DataContext callingContext, Expression[] args)
        {
            var context = CreateContext();
            SetParameters(context, callingContext, args);

            return Property.GetValue(instance, BindingFlags.DoNotWrapExceptions, null, Parameters.Count > 0 ? context.Data : null, null);
        }


        public override void SetValue(object instance, object value, object[] args)
        {
            var context = CreateContext();
            SetParameters(context, args);
            // value is passed separately from the index arguments, so args holds only the index
            // values, for example one element for this[int i].
            Property.SetValue(instance, value, BindingFlags.DoNotWrapExceptions, null, Parameters.Count > 0 ? context.Data : null, null);
        }

        public override void SetValue(object instance, object value, DataContext callingContext, Expression[] args)
        {
            var context = CreateContext();
            SetParameters(context, callingContext, args);
            Property.SetValue(instance, value, BindingFlags.DoNotWrapExceptions, null, Parameters.Count > 0 ? context.Data : null, null);
        }

        public ReflectionPropertyInfo(RuntimeObject parent, System.Reflection.PropertyInfo property) : base(parent)
        {
            _slotCount = 0;
            Property = property;
            Type = this.ToType(property.PropertyType);
            DeclaringType = this.ToType(property.DeclaringType);
            // Modifiers come from the getter, or from the setter when there is no getter.
            var method = property.GetMethod ?? property.SetMethod;
            Modifiers = Modifiers.Public;
            if (method.IsStatic)
            {
                Modifiers |= Modifiers.Static;
            }
            if (method.IsAbstract)
            {
                Modifiers |= Modifiers.Abstract;
            }
            if (method.IsVirtual)
            {
                // Reflection reports abstract accessors and interface implementations as virtual,
                // so those get Virtual as well.
                Modifiers |= Modifiers.Virtual;
            }

            if (property.GetMethod != null)
            {
                // Accessors are created with the same parent as this property, not with the
                // property itself.
                GetMethod = new ReflectionMethodInfo(parent, property.GetMethod);
            }

            if (property.SetMethod != null)
            {
                SetMethod = new ReflectionMethodInfo(parent, property.SetMethod);
            }

            Parameters.AddRange(this.GetParameters(property.GetIndexParameters()));
            
            // Any indexed property is named Item for scripts, so it is looked up under that name
            // whatever its .NET name is.
            Name = Parameters.Count > 0 ? "Item" : property.Name;
            this.AddToScope();
        }
    }
}

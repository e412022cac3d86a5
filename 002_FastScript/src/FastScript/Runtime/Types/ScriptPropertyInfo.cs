/*
 * Models a script-declared property or indexer whose reads and writes go either to a generated
 * backing field or to script accessor methods. Callers create the property, then its accessors
 * through CreateGetter and CreateSetter, and only then call CreateBackingField, because the
 * field's readonly flag depends on whether a setter exists. GetValue and SetValue check
 * BackingField first. When it is set, the accessors are bypassed; otherwise the getter runs as a
 * method and the setter runs through PropertySetter.Invoke, which puts the assigned value into the
 * setter's last parameter.
 */
using System;

using FastScript.Runtime.Utils;


namespace FastScript.Runtime.Types
{
    public class ScriptPropertyInfo : PropertyInfo, IDataContextOwner, IVirtualMember, IInterfaceMember
    {
        /// <summary>
        /// Feeds IDataContextOwner.AddSlot, which hands out 0, then 1, and so on.
        /// </summary>
        private int _slotCount;

        /// <summary>
        /// Flagged as special-name so member scans, such as the interface table build, skip it and
        /// match the property instead.
        /// </summary>
        private class PropertyGetter : ScriptMethodInfo
        {
            public override bool IsSpecialName => true;

            public PropertyGetter(RuntimeObject parent, string name, TypeInfo returnType, Modifiers modifiers,
                bool isLocalFunction)
                : base(parent, name, returnType, modifiers, isLocalFunction)
            {
            }
        }

        private class PropertySetter : ScriptMethodInfo
        {
            public override bool IsSpecialName => true;

            /// <summary>
            /// A static setter ignores the given instance and uses the type's static data context.
            /// The index arguments fill the leading parameters, the value goes into the last
            /// parameter that CreateSetter appended, and out arguments are copied back into args
            /// after the body runs.
            /// </summary>
            public void Invoke(object instance, object value, object[] args)
            {
                if (IsStatic && !IsLocalFunction)
                    instance = ((ScriptTypeInfo) Parent).StaticContext.GetDataContext();
				DataContext context = CreateContext(instance as DataContext);
				SetParameters(context, args, false);
                Parameters[Parameters.Count - 1].SetValue(context, value);
                Body?.Execute(context);
                CopyOutParameters(context, args);
            }

			/// <summary>
			/// Same order as the array overload, but the index arguments come as expressions paired
			/// with the caller's context, and out values go back there.
			/// </summary>
			public void Invoke(object instance, object value, DataContext callingContext, Expression[] args)
			{
				if (IsStatic && !IsLocalFunction)
					instance = ((ScriptTypeInfo)Parent).StaticContext.GetDataContext();
				DataContext context = CreateContext(instance as DataContext);
				SetParameters(context, callingContext, args, false);
				Parameters[Parameters.Count - 1].SetValue(context, value);
				Body?.Execute(context);
				CopyOutParameters(context, callingContext, args);
			}

			public PropertySetter(RuntimeObject parent, string name, TypeInfo returnType, Modifiers modifiers,
                bool isLocalFunction)
                : base(parent, name, returnType, modifiers, isLocalFunction)
            {
            }
        }

        public ScriptFieldInfo BackingField { get; private set; }

        public override string Name { get; }

        public override TypeInfo Type { get; }

        public override TypeInfo DeclaringType => Parent as TypeInfo;

        public override Modifiers Modifiers { get; }

        public bool IsAutoProperty { get; private set; }

        public bool IsIndexProperty => Parameters.Count > 0;

        int IDataContextOwner.AddSlot(RuntimeObject obj) => _slotCount++;

        int IVirtualMember.VmtSlot { get; set; }

        SignatureResult IVirtualMember.IsSameSignature(IVirtualMember other) => IsSameSignature(other as PropertyInfo);

        SignatureResult IInterfaceMember.IsSameSignature(IInterfaceMember other) => IsSameSignature(other as PropertyInfo);

        /// <summary>
        /// Without a setter, the property is writable only through a writable backing field, so a
        /// computed getter-only property is always read-only. With a setter, access levels ranking
        /// below Internal allow writes only from code inside the declaring type, or, for Protected,
        /// from a derived type.
        /// </summary>
        public override bool IsReadonly(RuntimeObject caller)
        {
            if (SetMethod == null)
                return BackingField == null || BackingField.IsReadonly(caller);

            Modifiers m = SetMethod.Modifiers & Modifiers.AccessModifiers;
            if (m < Modifiers.Internal)
            {
                if (caller.HasParent(DeclaringType))
                    return false;
                if (m == Modifiers.Protected && caller.FindEnclosingType().IsSubclassOf(DeclaringType))
                    return false;
                return true;
            }

            return false;
        }

		public override object GetValue(object instance, object[] args)
        {
            if (BackingField == null)
                return GetMethod.Invoke(instance, args);
            // For a struct script type, the stored value is returned through
            // TypeHelper.DefensiveCopyStruct rather than directly.
            return Type is ScriptTypeInfo { IsValueType: true } ? TypeHelper.DefensiveCopyStruct(BackingField.GetValue(instance)) : BackingField.GetValue(instance);
        }

		public override object GetValue(object instance, DataContext callingContext, Expression[] args)
		{
			if (BackingField == null)
				return GetMethod.Invoke(instance, callingContext, args);
			return Type is ScriptTypeInfo { IsValueType: true } ? TypeHelper.DefensiveCopyStruct(BackingField.GetValue(instance)) : BackingField.GetValue(instance);
		}

		/// <summary>
		/// Without a backing field, SetMethod must be the PropertySetter made by CreateSetter.
		/// </summary>
		public override void SetValue(object instance, object value, object[] args)
        {
            if (BackingField != null)
                BackingField.SetValue(instance, value);
            else
                ((PropertySetter) SetMethod).Invoke(instance, value, args);
        }

		public override void SetValue(object instance, object value, DataContext callingContext, Expression[] args)
		{
			if (BackingField != null)
				BackingField.SetValue(instance, value);
			else
				((PropertySetter)SetMethod).Invoke(instance, value, callingContext, args);
		}

		/// <summary>
		/// Keeps only the access bits, inherits the property's access when the accessor declares
		/// none, and adds Static for static properties. Example: on a public static property, a
		/// getter with no modifier becomes Public | Static, and a private setter becomes Private |
		/// Static.
		/// </summary>
		private Modifiers NormalizeGetterSetterModifiers(Modifiers modifiers)
        {
            modifiers &= Modifiers.AccessModifiers;
            if (modifiers == 0)
                modifiers = Modifiers & Modifiers.AccessModifiers;
            if (IsStatic)
                modifiers |= Modifiers.Static;
            return modifiers;
        }

        public void CreateGetter(Modifiers modifiers)
        {
            modifiers = NormalizeGetterSetterModifiers(modifiers);
            GetMethod = new PropertyGetter(Parent, "get_" + Name, Type, modifiers, false);
            GetMethod.AssignParameters(Parameters);
        }

        public void CreateSetter(Modifiers modifiers, string valueParamName)
        {
            modifiers = NormalizeGetterSetterModifiers(modifiers);
            // Index parameters come first and the value parameter last, which is the order
            // PropertySetter.Invoke depends on.
            SetMethod = new PropertySetter(Parent, "set_" + Name, this.ToType(typeof(void)), modifiers, false);
            SetMethod.AssignParameters(Parameters);
            SetMethod.Parameters.Add(new Parameter(SetMethod, valueParamName, Type, false, ParameterModifier.None, false, null));
        }

        public void SetAutoProperty() => IsAutoProperty = true;

        public void CreateBackingField()
        {
            Modifiers modifiers = Modifiers.Private;
            if (IsStatic)
                modifiers |= Modifiers.Static;
            // If CreateSetter has not run yet, the field is marked Readonly, and IsReadonly then
            // reports the property as read-only.
            if (SetMethod == null)
                modifiers |= Modifiers.Readonly;
            BackingField = new ScriptFieldInfo(Parent, Name + "_backingfield", Type, modifiers);
        }

        public ScriptPropertyInfo(RuntimeObject parent, string name, TypeInfo type, Modifiers modifiers)
            : base(parent)
        {
            Name = name;
            Type = type;
            Modifiers = modifiers;
            this.AddToScope();
        }
    }
}

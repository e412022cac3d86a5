/*
 * Represents a script-defined class, struct or interface at runtime. It owns the slot layouts for
 * static and instance fields, builds the virtual and interface member tables, and creates
 * instances. Fields register slots through IDataContextOwner.AddSlot, which routes each slot to
 * the static or instance TypeContext. Those contexts later create DataContexts with that slot
 * count and run field initializers. Static state is built lazily, once, on first use of
 * StaticContext, with static field initializers running before the static constructor. SetBaseType
 * must precede BuildMemberTables, which builds the base type's tables first and copies them into
 * this type's tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using FastScript.Runtime.Utils;


namespace FastScript.Runtime.Types
{
    public class ScriptTypeInfo : TypeInfo, IDataContextOwner
    {
        #region Internal аbstract nested classes

        /// <summary>
        /// Shared base of the static and instance layouts: it counts slots and caches which fields
        /// need initializing.
        /// </summary>
        internal abstract class TypeContext : RuntimeObject
        {
            private int _slotCount;
            private List<ScriptFieldInfo> _fieldsToInitialize;

            public ScriptTypeInfo Owner { get; }

            /// <summary>
            /// Returns the new slot's index; each context reads the count at the moment it is
            /// created.
            /// </summary>
            internal int AddSlot() => _slotCount++;

            public abstract DataContext GetDataContext();

            protected DataContext CreateContext() => new DataContext(null, Owner, _slotCount, true);

            /// <summary>
            /// Lists fields of the requested kind that have an initializer or a value type;
            /// reference fields without an initializer are left out.
            /// </summary>
            private List<ScriptFieldInfo> GetFieldsToInitialize(bool isStatic)
            {
                var result = new List<ScriptFieldInfo>();
                foreach (INamedItem item in Owner.Items)
                {
                    if (item is ScriptFieldInfo fieldInfo && fieldInfo.IsStatic == isStatic)
                    {
                        if (fieldInfo.Initializer != null || fieldInfo.Type.IsValueType)
                            result.Add(fieldInfo);
                    }
                }
                return result;
            }

            protected void InitFields(DataContext context, bool isStatic)
            {
                // Computed once and reused, which holds because each subclass always passes the
                // same isStatic value.
                if (_fieldsToInitialize == null)
                    _fieldsToInitialize = GetFieldsToInitialize(isStatic);
                foreach (ScriptFieldInfo fieldInfo in _fieldsToInitialize)
                    fieldInfo.Init(context);
            }

            public TypeContext(ScriptTypeInfo owner) : base(owner)
            {
                Owner = owner;
            }
        }

        #endregion

        #region Private nested classes

        private class StaticTypeContext : TypeContext
        {
            private readonly object _syncRoot = new object();

            private DataContext _context;

            /// <summary>
            /// The lock keeps initialization to one run across threads. _context is assigned before
            /// the initializers run and Monitor locks are reentrant, so static code that reads
            /// static state on the same thread gets the partly built context instead of recursing.
            /// </summary>
            public override DataContext GetDataContext()
            {
                lock (_syncRoot)
                {
                    if (_context == null)
                    {
                        _context = CreateContext();
                        try
                        {
                            InitFields(_context, true);
                            Owner.CallStaticConstructor();
                        }
                        catch
                        {
                            // not initialized: the next access runs the initializers again and raises the error again
                            _context = null;
                            throw;
                        }
                    }
                }

                return _context;
            }

            public StaticTypeContext(ScriptTypeInfo owner) : base(owner)
            {
            }
        }

        private class InstanceTypeContext : TypeContext
        {
            /// <summary>
            /// Each call builds a fresh instance context with its field initializers applied;
            /// CreateInstance attaches the base part.
            /// </summary>
            public override DataContext GetDataContext()
            {
                DataContext context = CreateContext();
                InitFields(context, false);
                return context;
            }

            public InstanceTypeContext(ScriptTypeInfo owner) : base(owner)
            {
            }
        }

        #endregion

        #region Public nested classes

        /// <summary>
        /// Base slots keep their positions at the front. Each member of this type then appends a
        /// slot, replaces the slot it overrides, or stays out of the table.
        /// </summary>
        public class VirtualMemberTable
        {
            private readonly ScriptTypeInfo _owner;
            private readonly List<IVirtualMember> _members;
            private readonly List<OverrideError> _overrideErrors;
            private readonly bool _caseSensitive;

            public class OverrideError
            {
                public SignatureResult Result { get; }

                public IVirtualMember VirtualMember { get; }

                public IVirtualMember OverrideMember { get; }

                public OverrideError(SignatureResult result, IVirtualMember virtualMember, IVirtualMember overrideMember)
                {
                    Result = result;
                    VirtualMember = virtualMember;
                    OverrideMember = overrideMember;
                }
            }

            /// <summary>
            /// Returns the value stored in VmtSlot: a new slot for virtual or abstract members, the
            /// overridden slot for an override, -1 for non-virtual members and -2 when an override
            /// fails.
            /// </summary>
            private int Add(IVirtualMember member)
            {
                if (member == null)
                    throw new ArgumentNullException(nameof(member));

                if (_members.Contains(member))
                    throw new Exception($"Member {member} already present in VMT");

                bool isVirtual = (member.Modifiers & Modifiers.Virtual) != 0 || (member.Modifiers & Modifiers.Abstract) != 0;
                bool isOverride = (member.Modifiers & Modifiers.Override) != 0;

                if (isVirtual)
                {
                    _members.Add(member);
                    return _members.Count - 1;
                }

                if (isOverride)
                {
                    // Searches from the newest slot backwards using the language's case rule and
                    // stops at the first same-named member whose signature is not NotMatch.
                    // Example: with base [Foo, Bar], a matching override of Bar replaces index 1
                    // and gets slot 1, while a partial match records an OverrideError and gets -2.
                    for (int i = _members.Count - 1; i >= 0; i--)
                    {
                        if (string.Compare(_members[i].Name, member.Name, !_caseSensitive) == 0)
                        {
                            SignatureResult signatureResult = _members[i].IsSameSignature(member);
                            if (signatureResult != SignatureResult.NotMatch)
                            {
                                if (signatureResult == SignatureResult.Match)
                                {
                                    _members[i] = member;
                                    return i;
                                }
                                _overrideErrors.Add(new OverrideError(signatureResult, _members[i], member));
                                return -2; // Skip errors processing for override.
                            }
                        }
                    }
                    // Отдельную ошибку для "missing virtual implementation"
                    _overrideErrors.Add(new OverrideError(SignatureResult.NotMatch, null, member));
                    return -2; // Error: There is no method to override
                }

                return -1;
            }

            private void Build()
            {
                foreach (object item in _owner.Items)
                {
                    if (item is IVirtualMember member)
                        member.VmtSlot = Add(member);
                }
            }

            /// <summary>
            /// Indexes outside the table, including -1 and -2, give null.
            /// </summary>
            public IVirtualMember Get(int index) => index >= 0 && index < _members.Count ? _members[index] : null;

            public OverrideError[] GetOverrideErrors() => _overrideErrors.ToArray();

            /// <summary>
            /// An abstract entry stays only while no override has replaced its slot.
            /// </summary>
            public IEnumerable<IVirtualMember> GetNotImplementedAbstractMembers() =>
                _members.Where(x => (x.Modifiers & Modifiers.Abstract) != 0);

            public VirtualMemberTable(ScriptTypeInfo owner, VirtualMemberTable baseTable)
            {
                _owner = owner;
                _members = new List<IVirtualMember>();
                _overrideErrors = new List<OverrideError>();
                _caseSensitive = owner.TypeSystem().LanguageProvider.CaseSensitive;
                if (baseTable != null)
                    _members.AddRange(baseTable._members);
                Build();
            }
        }

        /// <summary>
        /// Maps each interface member to its implementing member, or to null when none is found.
        /// </summary>
        public class InterfaceMemberTable
        {
            private readonly ScriptTypeInfo _owner;
            private readonly Dictionary<IInterfaceMember, IInterfaceMember> _members;

            private void AddMember(IInterfaceMember member, IInterfaceMember impl)
            {
                _members[member] = impl;
            }

            private IInterfaceMember FindImplementation(IInterfaceMember member, string name)
            {
                // Searches public members, including inherited ones; the first exact signature
                // match wins.
                foreach (INamedItem item in _owner.FindItems(name, SearchFlags.Public | SearchFlags.TypeMember | SearchFlags.BaseItems | SearchFlags.ThisMemberOnly))
                {
                    if (item is IInterfaceMember impl && impl.IsSameSignature(member) == SignatureResult.Match)
                        return impl;
                }
                return null;
            }

            private void Build()
            {
                foreach (TypeInfo type in _owner.GetAllInterfaces())
                {
                    foreach (INamedItem item in type.Items)
                    {
                        if (item is MethodBase methodBase && methodBase.IsSpecialName)
                            continue;
                        
                        if (item is IInterfaceMember member)
                        {
                            // Первый поиск - с полным именем.
                            // Второй - просто по имени.
                            IInterfaceMember impl = FindImplementation(member, type.Name + "." + member.Name)
                                                    ?? FindImplementation(member, member.Name);
                            AddMember(member, impl);
                        }
                    }
                }
            }

            public IInterfaceMember GetImplementation(IInterfaceMember member)
            {
                IInterfaceMember result;
                return _members.TryGetValue(member, out result) ? result : null;
            }

            public IEnumerable<IInterfaceMember> GetNotImplementedInterfaceMembers() => 
                _members.Where(x => x.Value == null).Select(x => x.Key);

            public InterfaceMemberTable(ScriptTypeInfo owner, InterfaceMemberTable baseTable)
            {
                _owner = owner;
                _members = new Dictionary<IInterfaceMember, IInterfaceMember>();
                // Base entries are copied first so Build can overwrite them with this type's
                // lookups.
                if (baseTable != null)
                    foreach (KeyValuePair<IInterfaceMember, IInterfaceMember> pair in baseTable._members)
                        _members[pair.Key] = pair.Value;
                Build();
            }
        }

        #endregion

        private TypeInfo _baseType;
        private TypeInfo[] _interfaces;
        private Modifiers _modifiers;

        internal TypeContext StaticContext { get; }

        internal TypeContext InstanceContext { get; }

        public VirtualMemberTable VMT { get; private set; }

        public InterfaceMemberTable IMT { get; private set; }

        public override string Name { get; }

        public override System.Type UnderlyingSystemType => typeof(object);

        public override TypeInfo BaseType => _baseType ?? this.TypeSystem().ScriptBaseClass;

        public override TypeInfo DeclaringType => Parent as TypeInfo;

        public override Modifiers Modifiers => _modifiers;

        public override bool IsArray => false;

        public override bool IsPrimitive => false;

        public override bool IsSystemObject => false;

        public override bool IsValueType { get; }

        public override bool IsInterface { get; }

        public override TypeCode TypeCode => TypeCode.Object;

        public override bool IsGenericParameter => false;

        public override bool IsGenericType => false;

        public override bool ContainsGenericParameters => false;

        public override TypeInfo MakeArrayType(int rank) => ArrayHelper.MakeArrayType(this, rank);

        public override TypeInfo MakeGenericType(TypeInfo[] types) => throw new NotImplementedException();

        public override TypeInfo GetElementType() => null;

        public override int GetArrayRank() => 0;

        public override TypeInfo GetGenericTypeDefinition() => null;

        public override TypeInfo[] GetGenericArguments() => Array.Empty<TypeInfo>();

        public override TypeInfo[] GetInterfaces() => _interfaces ?? Array.Empty<TypeInfo>();

        public void SetModifiers(Modifiers modifiers) => _modifiers = modifiers;

        /// <summary>
        /// Only fields get slots, numbered from 0 separately in the static and instance layouts.
        /// </summary>
        int IDataContextOwner.AddSlot(RuntimeObject obj)
        {
            if (!(obj is ScriptFieldInfo field))
                throw new Exception(obj + " must be of ScriptFieldInfo type");
            return field.IsStatic ? StaticContext.AddSlot() : InstanceContext.AddSlot();
        }

        private bool _checking;

        /// <summary>
        /// A type already marked by _checking means the base chain loops. Example: if A derives
        /// from B and B from A, A marks itself, B marks itself and asks A, A returns false, and
        /// both flags are cleared on the way back.
        /// </summary>
        private bool CheckBaseType()
        {
            if (_checking)
                return false;
            _checking = true;
            var stinfo = BaseType as ScriptTypeInfo;
            bool result = stinfo == null || stinfo.CheckBaseType();
            _checking = false;
            return result;
        }

        private bool CheckInterfaces()
        {
            if (_checking)
                return false;
            _checking = true;
            bool result = true;
            foreach (TypeInfo type in GetInterfaces())
            {
                if (type is ScriptTypeInfo stinfo && !stinfo.CheckInterfaces())
                {
                    result = false;
                    break;
                }
            }
            _checking = false;
            return result;
        }

        public void BuildMemberTables()
        {
            // Interfaces get no tables, and a type whose VMT already exists is skipped. The base
            // tables are built first so their slots can be copied.
            if (IsInterface || VMT != null)
                return;
            var baseScriptType = BaseType as ScriptTypeInfo;
            baseScriptType?.BuildMemberTables();
            VMT = new VirtualMemberTable(this, baseScriptType?.VMT);
            IMT = new InterfaceMemberTable(this, baseScriptType?.IMT);
        }

        public void SetBaseType(TypeInfo baseType, TypeInfo[] interfaces)
        {
            if (baseType != null && !baseType.IsSystemObject && !(baseType is ScriptTypeInfo))
                throw new ArgumentException("Base type must be either the System.Object or a script-defined type", nameof(baseType));
            // System.Object is stored as null, so BaseType falls back to the type system's
            // ScriptBaseClass.
            if (baseType == null || baseType.IsSystemObject)
                baseType = null;
            _baseType = baseType;
            _interfaces = interfaces;
            // On a loop, the field just set is cleared before StackOverflowException is thrown.
            if (!CheckBaseType())
            {
                _baseType = null;
                throw new StackOverflowException();
            }
            if (!CheckInterfaces())
            {
                _interfaces = null;
                throw new StackOverflowException();
            }
        }

        private IEnumerable<ScriptConstructorInfo> GetConstructors(bool isStatic) =>
            Items.OfType<ScriptConstructorInfo>().Where(x => x.IsStatic == isStatic);

        private void CallStaticConstructor()
        {
            // Runs only when exactly one static constructor is declared.
            ScriptConstructorInfo[] constructors = GetConstructors(true).ToArray();
            if (constructors.Length != 1)
                return;
            constructors[0].Invoke(null);
        }

        public bool HasConstructors() => GetConstructors(false).Any();

        public bool HasParameterlessConstructor()
        {
            ScriptConstructorInfo[] constructors = GetConstructors(false).ToArray();
            // A type with no instance constructors has an implicit parameterless one.
            return constructors.Length == 0 || constructors.Where(x => x.Parameters.Count == 0).Any();
        }

        public DataContext CreateInstance(params object[] args)
        {
            if (args == null)
                args = Array.Empty<object>();
            // With no arguments and a BaseType that resolves to null, no instance is created.
            if (args.Length == 0 && BaseType == null)
                return null;

            // Forces static initialization before any instance exists.
            StaticContext.GetDataContext();

            ScriptConstructorInfo[] constructors = GetConstructors(false).ToArray();
            // Without constructors, or for a struct called with no arguments, the instance comes
            // from field initializers alone. It is linked to a freshly created base instance, and
            // this repeats up the chain.
            if ((constructors.Length == 0 || IsValueType) && args.Length == 0)
            {
                ScriptTypeInfo baseType = BaseType as ScriptTypeInfo;
                DataContext baseInstance = baseType?.CreateInstance();
                DataContext context = InstanceContext.GetDataContext();
                context.SetParent(baseInstance);
                return context;
            }

            // For binding, a DataContext counts as its script type, null maps to the Null type,
            // and other values map to their runtime type.
            TypeInfo[] paramTypes = args.Select(x => x is DataContext dc ? dc.Owner as TypeInfo : this.ToType(x?.GetType()) ?? Null).ToArray();
            var constructor = (ScriptConstructorInfo)MethodBinder.BindToMember(constructors, null, paramTypes);
            List<Parameter> parameters = constructor.Parameters;
            int count = parameters.Count;
            // Fills defaults for parameters missing before the last one. Example: constructor (a,
            // b = 5, c = 6) with args (1) becomes (1, 5) here, and the final fill below adds 6.
            if (args.Length < count - 1)
                args = args.Concat(parameters.Skip(args.Length).Take(count - 1 - args.Length).Select(x => x.DefaultValue)).ToArray();
            // A params parameter collects the trailing arguments into an array unless exactly one
            // argument sits in its position and is already assignable to the array type. Example:
            // for (int a, params int[] rest), the args (1, 2, 3) become (1, [2, 3]), and (1)
            // becomes (1, []).
            if (count > 0 && parameters[count - 1].IsParamArray && !(args.Length == count && parameters[count - 1].Type.IsImplicitlyAssignableFrom(paramTypes[count - 1])))
            {
                Array array = Array.CreateInstance(parameters[count - 1].Type.GetElementType().UnderlyingSystemType, args.Length - count + 1);
                Array.Copy(args, count - 1, array, 0, array.Length);
                args = args.Take(count - 1).Append(array).ToArray();
            }
            // Any parameter still without an argument gets its default value.
            args = args.Concat(parameters.Skip(args.Length).Select(x => x.DefaultValue)).ToArray();
            return constructor.Invoke(args) as DataContext;
        }

        public ScriptTypeInfo(RuntimeObject parent, string name, Modifiers modifiers, bool isStruct = false,
            bool isInterface = false) : base(parent)
        {
            StaticContext = new StaticTypeContext(this);
            InstanceContext = new InstanceTypeContext(this);
            Name = name;
            IsValueType = isStruct;
            IsInterface = isInterface;
            // Interfaces are always abstract and structs always sealed, whatever modifiers are
            // passed in.
            if (isInterface)
                modifiers |= Modifiers.Abstract;
            if (isStruct)
                modifiers |= Modifiers.Sealed;
            SetModifiers(modifiers);
            this.AddToScope();
        }
    }
}

/*
 * Describes a .NET delegate type for scripts. It reads the return type and parameters lazily from
 * the delegate's Invoke method, and adds members when the Items Init event fires.
 */
using System;

namespace FastScript.Runtime.Types
{
    internal class ReflectionDelegateInfo : DelegateInfo
    {
        private bool _initialized;
        private TypeInfo _returnType;
        private Parameter[] _parameters;

        public Type DelegateType { get; }
        public override TypeInfo ReturnType
        {
            get
            {
                EnsureInit();
                return _returnType;
            }
        }

        public override Parameter[] Parameters
        {
            get
            {
                EnsureInit();
                return _parameters;
            }
        }

        public override string Name { get; }

        public override Modifiers Modifiers { get; }

        /// <summary>
        /// Runs once, on the first read of ReturnType or Parameters. A type without an Invoke
        /// method gets TypeInfo.Null and an empty parameter list. The flag is set last, after both
        /// fields hold values.
        /// </summary>
        private void EnsureInit()
        {
            if (_initialized) return;
            var invoke = DelegateType.GetMethod("Invoke");
            if (invoke != null)
            {
                _returnType = this.ToType(invoke.ReturnType);
                _parameters = this.GetParameters(invoke.GetParameters());
            }
            else
            {
                _returnType = TypeInfo.Null;
                _parameters = Array.Empty<Parameter>();
            }
            _initialized = true;
        }


        private void Items_Init(object sender, EventArgs e)
        {
            AddMembers();
        }

        public ReflectionDelegateInfo(RuntimeObject parent, Type delegateType) : base(parent)
        {
            DelegateType = delegateType;
            Name = delegateType.Name;
            // Reported as public and static whatever the .NET type's own visibility is.
            Modifiers = Modifiers.Public | Modifiers.Static;
            Items.Init += Items_Init;
            this.AddToScope();
        }
    }
}

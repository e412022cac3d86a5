/*
 * Exposes a .NET method to scripts. The constructor converts the return, declaring and parameter
 * types and maps the static, abstract and virtual flags. Each Invoke fills a fresh DataContext
 * from the arguments and calls the reflected method with that context's Data array. It then copies
 * ref and out values back to the caller's array or argument expressions.
 */
using System.Reflection;
using System.Runtime.CompilerServices;

namespace FastScript.Runtime.Types
{
    internal class ReflectionMethodInfo : MethodInfo, IDataContextOwner, IInterfaceMember
    {
        private int _slotCount;
        private TypeInfo[] _genericArguments;

        /// <summary>
        /// Gets the underlined <see cref="System.Reflection.MethodInfo"/>
        /// </summary>
        public System.Reflection.MethodInfo Method { get; }

        public override string Name => Method.Name;
        public override bool IsExtension { get; }
        public override TypeInfo DeclaringType { get; }
        public override TypeInfo ReturnType { get; }
        public override Modifiers Modifiers { get; }
        public override bool IsGenericMethodDefinition { get; }

        /// <summary>
        /// Converted once and cached; a non-generic method yields an empty array, because
        /// reflection returns no generic arguments for it.
        /// </summary>
        public override TypeInfo[] GetGenericArguments()
        {
            if (_genericArguments == null)
            {
                var args = Method.GetGenericArguments();
                _genericArguments = new TypeInfo[args.Length];
                for (int i = 0; i < args.Length; i++)
                {
                    _genericArguments[i] = this.ToType(args[i]);
                }
            }

            return _genericArguments;
        }

        SignatureResult IInterfaceMember.IsSameSignature(IInterfaceMember other)
        {
            // A non-MethodInfo argument becomes null through the cast, which IsSameSignature
            // reports as NotMatch.
            return IsSameSignature(other as MethodInfo);
        }

        /// <summary>
        /// Returns 0 for the first slot, 1 for the next, and so on; the running count sizes each
        /// context created afterwards.
        /// </summary>
        int IDataContextOwner.AddSlot(RuntimeObject obj)
        {
            return _slotCount++;
        }

        private DataContext CreateContext()
        {
            return new DataContext(null, this, _slotCount, false);
        }

        public override object Invoke(object instance, object[] args)
        {
            var context = CreateContext();
            // Throws ArgumentOutOfRangeException when args holds fewer or more values than
            // Parameters, because SetParameters is called with its default throwOnArgsMismatch of
            // true.
            SetParameters(context, args);
            // With DoNotWrapExceptions an exception from the target method propagates unwrapped
            // instead of as TargetInvocationException.
            var result = Method.Invoke(instance, BindingFlags.DoNotWrapExceptions, null, context.Data, null);
            CopyOutParameters(context, args);
            return result;
        }

        public override object Invoke(object instance, DataContext callingContext, Expression[] args)
        {
            var context = CreateContext();
            SetParameters(context, callingContext, args);
            var result = Method.Invoke(instance, BindingFlags.DoNotWrapExceptions, null, context.Data, null);
            CopyOutParameters(context, callingContext, args);
            return result;
        }

        public override MethodInfo MakeGenericMethod(TypeInfo[] arguments)
        {
            return GenericHelper.MakeGenericMethod(this, arguments);
        }

        public ReflectionMethodInfo(RuntimeObject parent, System.Reflection.MethodInfo method) : base(parent)
        {
            _slotCount = 0;
            Method = method;
            DeclaringType = this.ToType(method.DeclaringType);
            ReturnType = this.ToType(method.ReturnType);
            Modifiers = Modifiers.Public;
            if (method.IsStatic)
            {
                Modifiers |= Modifiers.Static;
            }
            if (method.IsAbstract)
            {
                Modifiers |= Modifiers.Abstract;
            }
            // Reflection also reports abstract methods and interface implementations as virtual,
            // so such methods get the Virtual flag and IsVirtual is true for them.
            if (method.IsVirtual)
            {
                Modifiers |= Modifiers.Virtual;
            }
            IsExtension = method.IsDefined(typeof(ExtensionAttribute), inherit: false);
            IsGenericMethodDefinition = method.IsGenericMethodDefinition;
            Parameters.AddRange(this.GetParameters(method.GetParameters()));
            this.AddToScope();
        }
    }
}

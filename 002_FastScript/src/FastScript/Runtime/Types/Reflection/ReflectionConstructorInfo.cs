/*
 * Exposes a .NET constructor to scripts as a ConstructorInfo. Parameters come from reflection when
 * it is built. Each Invoke call fills a fresh DataContext with the arguments, passes that
 * context's Data array to the reflected constructor, and then reads ref and out values back into
 * the caller's arguments.
 */
using System.Reflection;

namespace FastScript.Runtime.Types
{
    internal class ReflectionConstructorInfo : ConstructorInfo, IDataContextOwner
    {
        private int _slotCount;
        
        public System.Reflection.ConstructorInfo Constructor { get; }

        public override string Name => ".ctor";

        public override TypeInfo DeclaringType { get; }

        public override TypeInfo ReturnType { get; }

        public override Modifiers Modifiers { get; }

        /// <summary>
        /// Hands out slot indices 0, 1, 2 and so on; CreateContext sizes every new context by the
        /// count handed out so far.
        /// </summary>
        int IDataContextOwner.AddSlot(RuntimeObject obj)
        {
            return _slotCount++;
        }

        private DataContext CreateContext()
        {
            return new DataContext(null, this, _slotCount, false);
        }

        public override object Invoke(object[] args)
        {
            var context = CreateContext();
            SetParameters(context, args);
            // DoNotWrapExceptions lets an exception thrown by the constructor surface as itself
            // instead of wrapped in a TargetInvocationException.
            var result = Constructor.Invoke(BindingFlags.DoNotWrapExceptions, null, context.Data, null);
            CopyOutParameters(context, args);
            return result;
        }

        public override object Invoke(DataContext callingContext, Expression[] args)
        {
            var context = CreateContext();
            SetParameters(context, callingContext, args);
            var result = Constructor.Invoke(BindingFlags.DoNotWrapExceptions, null, context.Data, null);
            CopyOutParameters(context, callingContext, args);
            return result;
        }

        public ReflectionConstructorInfo(TypeInfo parent, System.Reflection.ConstructorInfo constructor) : base(parent)
        {
            _slotCount = 0;
            Constructor = constructor;
            DeclaringType = this.ToType(constructor.DeclaringType);
            // The return type is the type that owns this constructor, so an invocation yields a
            // value of parent.
            ReturnType = parent;
            // Every constructor is reported as Public; only the static flag comes from reflection.
            Modifiers = constructor.IsStatic ? Modifiers.Public | Modifiers.Static : Modifiers.Public;
            Parameters.AddRange(this.GetParameters(constructor.GetParameters()));
            this.AddToScope();
        }

    }
}

/*
 * Base for calls and indexed accesses that take arguments. It provides dispatch helpers that look
 * up the runtime implementation through the owning script type's interface map and virtual table.
 * It also provides a one-time simplification of the arguments.
 */
namespace FastScript.Runtime.Expressions
{
    public abstract class ParameterizedMemberAccessExpression: MemberAccessExpression
    {
        protected bool _optimized;
        public Expression[] Arguments { get; set; }
        public bool UseVMT { get; set; }
        public abstract Parameter[] Parameters { get; }

        protected Types.ParameterizedMember GetMostDerivedVirtual(
          Types.ParameterizedMember member, object parentValue)
        {
            if (member is Types.IVirtualMember vm)
            {
                // Dispatch is redirected only when the parent value is a DataContext with a
                // ScriptTypeInfo owner; any other value, or an empty slot, keeps the bound member.
                if (parentValue is DataContext dc)
                {
                    var owner = dc.FindOwner<Types.ScriptTypeInfo>();
                    if (owner != null)
                    {
                        return owner.VMT.Get(vm.VmtSlot) as Types.ParameterizedMember ?? member;
                    }
                }
            }

            return member;
        }

        protected Types.ParameterizedMember GetInterfaceMemberImpl(
          Types.ParameterizedMember member, object parentValue)
        {
            var contract = member as Types.IInterfaceMember;
            if (contract != null)
            {
                if (parentValue is DataContext dc)
                {
                    var owner = dc.FindOwner<Types.ScriptTypeInfo>();
                    if (owner != null)
                    {
                        return owner.IMT.GetImplementation(contract) as Types.ParameterizedMember ?? member;
                    }
                }
            }

            return member;
        }

        protected void Optimize()
        {
            // Arguments must be non-null here. The array is rewritten in place, so later reads see
            // the unwrapped expressions.
            for (var i = 0; i < Arguments.Length; i++)
            {
                var arg = Arguments[i];
                if (arg is ArgumentExpression argument)
                {
                    arg = argument.Expression;
                }

                if (arg is VariableAccessExpression vae)
                {
                    // A variable access is replaced by its Variable, whose GetValue is the same
                    // call the wrapper makes; modifier wrappers are removed by the step above.
                    arg = vae.Variable;
                }

                Arguments[i] = arg;
            }

            _optimized = true;
        }

        public ParameterizedMemberAccessExpression(RuntimeObject parent, bool hasNullConditionalOperator) : base(parent, hasNullConditionalOperator)
        {
            UseVMT = true;
        }
    }
}

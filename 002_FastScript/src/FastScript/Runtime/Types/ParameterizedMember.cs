using System;
using System.Collections.Generic;
using System.Linq;

namespace FastScript.Runtime.Types
{
    /// <summary>
    /// A base class for parameterized members.
    /// </summary>
    public abstract class ParameterizedMember : MemberInfo, INameScope
    {
        /// <summary>
        /// Gets the scope items.
        /// </summary>
        public NameScopeItems Items { get; }

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        public List<Parameter> Parameters { get; }

        /// <summary>
        /// Gets a value that indicates whether this instance is virtual.
        /// </summary>
        public bool IsVirtual => (Modifiers & (Modifiers.Abstract | Modifiers.Virtual | Modifiers.Override)) != 0;

        /// <summary>
        /// Sets the parameters.
        /// </summary>
        /// <param name="context">The data context.</param>
        /// <param name="args">The parameters.</param>
        /// <param name="throwOnArgsMismatch">Flag indicates if we must throw exception when args mismatch.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// args - Not enough actual parameters
        /// or
        /// args - Too many actual parameters
        /// </exception>
        protected bool SetParameters(DataContext context, object[] args, bool throwOnArgsMismatch = true)
        {
            var paramCount = Parameters.Count;
            // A null args array counts as zero arguments.
            var argsCount = args != null ? args.Length : 0;
            // When throwOnArgsMismatch is false, extra arguments are ignored and missing
            // parameters are left unset.
            if (argsCount < paramCount && throwOnArgsMismatch)
            {
                throw new ArgumentOutOfRangeException(nameof(args), "Not enough actual parameters");
            }
            if (argsCount > paramCount && throwOnArgsMismatch)
            {
                throw new ArgumentOutOfRangeException(nameof(args), "Too many actual parameters");
            }

            var hasOutParameters = false;
            // The loop stops at the shorter of the two lists. For example, 3 parameters and 2
            // arguments set only parameters 0 and 1.
            for (int i = 0; i < paramCount && i < argsCount; i++)
            {
                var param = Parameters[i];
                param.SetValue(context, args[i]);
                // Ref parameters are flagged together with out so the caller knows to run
                // CopyOutParameters after the call.
                if (param.Modifier == ParameterModifier.Out || param.Modifier == ParameterModifier.Ref)
                {
                    hasOutParameters = true;
                }
            }

            // True when at least one assigned parameter is out or ref.
            return hasOutParameters;
        }

        /// <summary>
        /// Sets the parameters.
        /// </summary>
        /// <param name="context">The data context.</param>
        /// <param name="callingContext">The calling context.</param>
        /// <param name="args">The parameters.</param>
        /// <param name="throwOnArgsMismatch">Flag indicates if we must throw exception when args mismatch.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// args - Not enough actual parameters
        /// or
        /// args - Too many actual parameters
        /// </exception>
        protected bool SetParameters(DataContext context, DataContext callingContext, Expression[] args, bool throwOnArgsMismatch = true)
        {
            var paramCount = Parameters.Count;
            var argsCount = args != null ? args.Length : 0;
            if (argsCount < paramCount && throwOnArgsMismatch)
            {
                throw new ArgumentOutOfRangeException(nameof(args), "Not enough actual parameters");
            }
            if (argsCount > paramCount && throwOnArgsMismatch)
            {
                throw new ArgumentOutOfRangeException(nameof(args), "Too many actual parameters");
            }

            var hasOutParameters = false;

            // Arguments are evaluated in parameter order.
            for (int i = 0; i < paramCount && i < argsCount; i++)
            {
                var param = Parameters[i];
                // Each argument expression is evaluated in the caller's context, and its value is
                // stored in this member's context.
                param.SetValue(context, args[i].GetValue(callingContext));
                if (param.Modifier == ParameterModifier.Out || param.Modifier == ParameterModifier.Ref)
                {
                    hasOutParameters = true;
                }
            }

            return hasOutParameters;
        }

        /// <summary>
        /// Copies <b>out</b> parameters from the data context.
        /// </summary>
        /// <param name="context">The data context.</param>
        /// <param name="args">The parameters.</param>
        protected void CopyOutParameters(DataContext context, object[] args)
        {
            var paramCount = Parameters.Count;
            var argsCount = args != null ? args.Length : 0;
            // Only positions present in both lists are considered, matching SetParameters.
            for (int i = 0; i < paramCount && i < argsCount; i++)
            {
                var param = Parameters[i];
                if (param.Modifier == ParameterModifier.Out || param.Modifier == ParameterModifier.Ref)
                {
                    // Overwrites the caller's array in place, and only at out/ref positions.
                    args[i] = param.GetValue(context);
                }
            }
        }

        /// <summary>
        /// Copies <b>out</b> parameters from the data context.
        /// </summary>
        /// <param name="context">The data context.</param>
        /// <param name="callingContext">The calling context.</param>
        /// <param name="args">The parameters.</param>
        protected void CopyOutParameters(DataContext context, DataContext callingContext, Expression[] args)
        {
            var paramCount = Parameters.Count;
            var argsCount = args != null ? args.Length : 0;
            for (int i = 0; i < paramCount && i < argsCount; i++)
            {
                var param = Parameters[i];
                var argExp = args[i];
                if (param.Modifier == ParameterModifier.Out || param.Modifier == ParameterModifier.Ref)
                {
                    // Writes back through the argument expression, so the target must be
                    // assignable in the calling context.
                    argExp.SetValue(callingContext, param.GetValue(context));
                }
            }
        }

        internal bool IsSameParameters(ParameterizedMember other)
        {
            if (other == null) return false;
            return ParameterMixins.IsSameParameters(Parameters, other.Parameters);
        }

        /// <summary>
        /// Assigns the parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public void AssignParameters(IEnumerable<Parameter> parameters)
        {
            // Replaces any existing parameters. Each one is recreated with this member as its
            // owner instead of reusing the given instances.
            Parameters.Clear();
            foreach (var param in parameters)
            {
                Parameters.Add(new Parameter(this, param.Name, param.Type, param.IsParamArray, param.Modifier, param.HasDefaultValue, param.DefaultValue));
            }
        }

        internal override bool IsSame(MemberInfo other)
        {
            // A member that is not a ParameterizedMember becomes null here, so IsSameParameters
            // returns false.
            return base.IsSame(other) && IsSameParameters(other as ParameterizedMember);
        }

        /// <inheritdoc />
        public ParameterizedMember(RuntimeObject parent) : base(parent)
        {
            Parameters = new List<Parameter>();
            Items = new NameScopeItems(this);
        }
    }

}

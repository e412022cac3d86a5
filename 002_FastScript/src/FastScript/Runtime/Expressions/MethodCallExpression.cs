/*
 * Calls a method on the parent value. Abstract interface methods resolve to their implementation
 * and virtual methods resolve to the most derived override, and then the method is invoked with
 * the argument list.
 */
#region Using Directives

using System;

using FastScript.Runtime.Types;

#endregion

namespace FastScript.Runtime.Expressions
{
    public class MethodCallExpression: ParameterizedMemberAccessExpression
    {
        public MethodInfo Method { get; }
        public override TypeInfo Type { get; }
        public override Parameter[] Parameters { get; }

        public override object GetValue(DataContext context)
        {
            // Calculate instance context this method is going to be called for
            var parentValue = GetParentValue(context);
            if (HasNullConditionalOperator && parentValue == null)
            {
                return null;
            }

            var method = Method;

            // Find implementing method for the interface method
            if (method.IsAbstract)
            {
                // Interface resolution runs first so that the implementation it finds can still be
                // redirected through the VMT below.
                method = GetInterfaceMemberImpl(method, parentValue) as MethodInfo;
            }

            // Call most derived method when possible
            if (UseVMT && method.IsVirtual)
            {
                // Setting UseVMT to false skips this step and calls exactly the bound method.
                method = GetMostDerivedVirtual(method, parentValue) as MethodInfo;
            }

            // Optimize arguments
            if (!_optimized)
            {
                Optimize();
            }

            // Invoke the method
            return method.Invoke(parentValue, context, Arguments);
        }

        public MethodCallExpression(RuntimeObject parent, MethodInfo method, bool hasNullConditionalOperator) : base(
          parent, hasNullConditionalOperator)
        {
            Method = method;
            Type = GetType(method.ReturnType);
            // ToArray copies the parameters, so this array belongs to this expression.
            Parameters = method.Parameters.ToArray();
        }
    }
}

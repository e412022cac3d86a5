/*
 * Turns a method group into a delegate value: each evaluation builds a new ScriptDelegate bound to
 * the current parent value and Method. Its type is an unnamed private ScriptDelegateInfo built
 * from the method's signature.
 */
namespace FastScript.Runtime.Expressions
{
    #region Using Directives

    using System.Diagnostics.CodeAnalysis;
    using FastScript.Runtime.Types;
    #endregion

    public class DelegateExpression: MemberAccessExpression
    {
        public MethodInfo Method { get; }
        public override TypeInfo Type { get; }
        public override object GetValue(DataContext context)
        {
            return new ScriptDelegate(GetParentValue(context), Method);
        }

        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        public DelegateExpression(RuntimeObject parent, MethodInfo method) : base(parent, false)
        {
            Method = method;
            Type = new ScriptDelegateInfo(parent, "", Modifiers.Private, method);
        }
    }
}

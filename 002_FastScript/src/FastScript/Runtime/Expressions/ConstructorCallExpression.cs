/*
 * Creates an object through a bound constructor or, when none is bound, through the script type's
 * own CreateInstance. Optimize unwraps the arguments once, before the first invocation.
 */
#region Using Directives

using System;

using FastScript.Runtime.Types;

#endregion

namespace FastScript.Runtime.Expressions
{
    public class ConstructorCallExpression: ParameterizedMemberAccessExpression
    {
        public ConstructorInfo Constructor { get; }
        public override TypeInfo Type { get; }

        public override Parameter[] Parameters { get; }

        public override object GetValue(DataContext context)
        {
            // Optimize arguments
            if (!_optimized)
            {
                Optimize();
            }

            // A null constructor requires Type to be a ScriptTypeInfo; Parameters is then null as
            // well.
            if (Constructor == null)
            {
                return (Type as ScriptTypeInfo).CreateInstance();
            }

            return Constructor.Invoke(context, Arguments);
        }

        public ConstructorCallExpression(RuntimeObject parent, TypeInfo type, ConstructorInfo ctor) : base(parent, false)
        {
            Type = type;
            Constructor = ctor;
            Parameters = ctor?.Parameters.ToArray();
        }
    }
}

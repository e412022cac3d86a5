/*
 * Executes a switch. The value is computed once and compared with each case in list order. The
 * first matching case runs and no later case is tried, and the default runs only when no case
 * matches.
 */
using System;
using System.Collections.Generic;

namespace FastScript.Runtime.Statements
{
    public class SwitchStatement : ScopedStatement
    {
        public Expression Expression { get; set; }

        public List<CaseStatement> CaseStatements { get; }

        public Statement DefaultStatement { get; set; }

        /// <summary>
        /// A Break ends only the switch, so it becomes None; Continue and Return pass through to
        /// the enclosing loop or method.
        /// </summary>
        private State EatBreak(State state) => state != State.Break ? state : State.None;

        public override State Execute(DataContext context)
        {
            if (Expression == null)
                throw new ArgumentNullException(nameof(Expression));

            var value = Expression.GetValue(context);
            for (var i = 0; i < CaseStatements.Count; i++)
            {
                var s = CaseStatements[i];
                // Null entries in the case list are skipped.
                if (s != null && s.Match(value))
                {
                    return EatBreak(s.Execute(context));
                }
            }

            return EatBreak(Execute(DefaultStatement, context));
        }

        /// <summary>
        /// Initializes an instance of the <see cref="SwitchStatement" /> class.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        public SwitchStatement(RuntimeObject parent)
            : base(parent)
        {
            CaseStatements = new List<CaseStatement>();
        }
    }
}

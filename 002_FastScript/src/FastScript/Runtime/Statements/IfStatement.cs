/*
 * Executes an if statement, choosing the then-branch or else-branch from a boolean condition.
 */
using System;
namespace FastScript.Runtime.Statements
{
    public class IfStatement : ScopedStatement
    {
        public Expression Expression { get; set; }

        public Statement Statement { get; set; }

        public Statement ElseStatement { get; set; }

        public override State Execute(DataContext context)
        {
            if (Expression == null)
                throw new ArgumentNullException(nameof(Expression));

            // The branch's state is returned unchanged, so a Break, Continue or Return inside it
            // reaches the enclosing loop or method. The condition value must be a bool for the
            // unboxing cast to succeed.
            return (bool)Expression.GetValue(context)
                ? Execute(Statement, context)
                : Execute(ElseStatement, context);
        }

        /// <summary>
        /// Initializes an instance of the <see cref="IfStatement" /> class.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        public IfStatement(RuntimeObject parent)
            : base(parent)
        {
        }
    }
}

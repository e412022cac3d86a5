using System;
namespace FastScript.Runtime.Statements
{
    /// <summary>
    /// The while statement.
    /// </summary>
    public class WhileStatement : LoopStatement
    {
        /// <summary>
        /// Executes the statement
        /// </summary>
        /// <param name="context">
        /// Current execution context.
        /// </param>
        /// <returns>
        /// Statement state (normally None) that helps parent statements determine further nesting behavior (e.g. break).
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// Condition must be set
        /// </exception>
        public override State Execute(DataContext context)
        {
            if (Expression == null)
                throw new ArgumentNullException(nameof(Expression));

            // The condition is tested before every pass, so the body may never run. It must be a
            // bool; null or another type throws. Break exits, continue re-tests the condition, and
            // return is handed up unchanged.
            while ((bool)Expression.GetValue(context))
            {
                State state = Execute(Statement, context);
                if (state == State.Break)
                    break;
                if (state == State.Continue)
                    continue;
                if (state == State.Return)
                    return state;
            }
            return State.None;
        }

        /// <summary>
        /// Initializes an instance of the <see cref="WhileStatement" /> class.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        public WhileStatement(RuntimeObject parent)
            : base(parent)
        {
        }
    }
}

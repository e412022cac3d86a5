/*
 * Runs a do-while loop. The body executes once before the condition is first evaluated, and Break,
 * Continue and Return from the body are honored.
 */
using System;
namespace FastScript.Runtime.Statements
{
    public class DoWhileStatement : LoopStatement
    {
        public override State Execute(DataContext context)
        {
            if (Expression == null)
                throw new ArgumentNullException(nameof(Expression));

            do
            {
                State state = Execute(Statement, context);
                if (state == State.Break)
                    break;
                // In a do-while, continue jumps to the condition check, so the condition is still
                // evaluated after a Continue.
                if (state == State.Continue)
                    continue;
                if (state == State.Return)
                    return state;
            } while ((bool)Expression.GetValue(context));

            return State.None;
        }

        /// <summary>
        /// Initializes an instance of the <see cref="DoWhileStatement" /> class.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        public DoWhileStatement(RuntimeObject parent)
            : base(parent)
        {
        }
    }
}

/*
 * Runs a for loop: the initializer once, then the condition, body and iterator in turn. A missing
 * condition counts as true, so only Break or Return ends such a loop.
 */
namespace FastScript.Runtime.Statements
{
    public class ForStatement : LoopStatement
    {
        public Statement Initializer { get; set; }
        public Statement Iterator { get; set; }

        public override State Execute(DataContext context)
        {
            bool ConditionValue(DataContext e)
            {
                if (Expression == null)
                    return true;
                return (bool)Expression.GetValue(e);
            }

            Execute(Initializer, context);
            while (ConditionValue(context))
            {
                // A null body yields None, so the loop just runs the iterator.
                State state = Statement?.Execute(context) ?? State.None;
                if (state == State.Break)
                    break;
                // Continue still runs the iterator before the next condition check, as in C#;
                // Break skips it.
                if (state == State.Continue)
                {
                    Execute(Iterator, context);
                    continue;
                }
                if (state == State.Return)
                    return state;
                Execute(Iterator, context);
            }

            return State.None;
        }

        /// <summary>
        /// Initializes an instance of the <see cref="ForStatement" /> class.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        public ForStatement(RuntimeObject parent)
            : base(parent)
        {
        }
    }
}

using System.Collections.Generic;

namespace FastScript.Runtime.Statements
{
    public class StatementList : Statement
    {
        public List<Statement> Statements { get; }

        /// <summary>
        /// Executes the statement
        /// </summary>
        /// <param name="context">
        /// Current execution context.
        /// </param>
        /// <returns>
        /// Statement state (normally None) that helps parent statements determine further nesting behavior (e.g. break).
        /// </returns>
        public override State Execute(DataContext context)
        {
            // The first non-None state (break, continue or return) stops the list and is handed up
            // to the enclosing loop, switch or method. An empty list returns None.
            for (int i = 0; i < Statements.Count; i++)
            {
                State state = Execute(Statements[i], context);
                if (state != State.None)
                    return state;
            }

            return State.None;
        }

        /// <summary>
        /// Initializes an instance of the <see cref="StatementList" /> class.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        public StatementList(RuntimeObject parent)
            : base(parent)
        {
            Statements = new List<Statement>();
        }
    }
}

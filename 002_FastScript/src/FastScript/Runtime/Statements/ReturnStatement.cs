using FastScript.Runtime.Types;

namespace FastScript.Runtime.Statements
{
    public class ReturnStatement : Statement
    {
        /// <summary>
        /// Gets the method.
        /// </summary>
        /// <value>
        /// The method.
        /// </value>
        public ScriptMethodInfo Method { get; }

        /// <summary>
        /// Gets or sets the expression.
        /// </summary>
        /// <value>
        /// The expression.
        /// </value>
        public Expression Expression { get; set; }

        /// <summary>
        /// Executes the statement
        /// </summary>
        /// <param name="context">
        /// Current execution context
        /// </param>
        /// <returns>
        /// Statement state (normally None) that helps parent statements determine further nesting behavior (e.g. break)
        /// </returns>
        public override State Execute(DataContext context)
        {
            // A bare return leaves the method's return value as it was.
            if (Expression != null)
                Method.SetReturnValue(context, Expression.GetValue(context));

            // Return comes back even with no expression, so enclosing loops stop and pass it
            // outward.
            return State.Return;
        }

        /// <summary>
        /// Initializes an instance of the <see cref="ReturnStatement" /> class.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        /// <param name="method">
        /// The method.
        /// </param>
        public ReturnStatement(RuntimeObject parent, ScriptMethodInfo method)
            : base(parent)
        {
            // The method whose return value receives the expression's result. It is used only when
            // Expression is set.
            Method = method;
        }
    }
}

namespace FastScript.Runtime.Statements
{
    public class ExpressionStatement : Statement
    {
        public Expression Expression { get; set; }

        public override State Execute(DataContext context)
        {
            // The value is discarded, so only side effects count. A null expression does nothing,
            // and the result is always None.
            Expression?.GetValue(context);

            return State.None;
        }

        /// <summary>
        /// Initializes an instance of the <see cref="ExpressionStatement" /> class.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        public ExpressionStatement(RuntimeObject parent)
            : base(parent)
        {
        }
    }
}

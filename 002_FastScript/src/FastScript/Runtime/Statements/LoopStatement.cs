namespace FastScript.Runtime.Statements
{
    public abstract class LoopStatement : ScopedStatement
    {
        /// <summary>
        /// The loop condition. ForStatement treats null as always true.
        /// </summary>
        public Expression Expression { get; set; }

        /// <summary>
        /// The loop body. A null body counts as one that yields None.
        /// </summary>
        public Statement Statement { get; set; }

        /// <summary>
        /// Initializes an instance of the <see cref="LoopStatement" /> class.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        public LoopStatement(RuntimeObject parent)
            : base(parent)
        {
        }
    }
}

/*
 * Executes a local variable declaration by writing the initializer's value into the variable.
 */
using System;
namespace FastScript.Runtime.Statements
{
    public class DeclarationStatement : Statement
    {
        public Variable Variable { get; set; }

        public Expression Expression { get; set; }

        public override State Execute(DataContext context)
        {
            if (Variable == null)
                throw new ArgumentNullException(nameof(Variable));

            // Without an initializer the variable is not written at all, so it keeps whatever
            // value the context already holds for it.
            if (Expression != null)
                Variable.SetValue(context, Expression.GetValue(context));

            return State.None;
        }

        /// <summary>
        /// Initializes an instance of the <see cref="DeclarationStatement" /> class.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        public DeclarationStatement(RuntimeObject parent)
            : base(parent)
        {
        }
    }
}

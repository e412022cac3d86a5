/*
 * Throws the exception produced by its expression, or, for a bare throw, rethrows the exception
 * held by the nearest enclosing catch clause. The value must be an Exception for the cast to
 * succeed.
 */
using System;
namespace FastScript.Runtime.Statements
{
    public class ThrowStatement : Statement
    {
        public Expression Expression { get; set; }

        public override State Execute(DataContext context)
        {
            if (Expression == null)
            {
                // A bare throw outside any catch clause is reported as an ArgumentNullException
                // for the missing expression.
                var catchStatement = this.FindParentOfType<CatchStatement>();
                if (catchStatement == null)
                    throw new ArgumentNullException(nameof(Expression));

                throw (Exception)catchStatement.Exception.GetValue(context);
            }

            throw (Exception)Expression.GetValue(context);
        }

        /// <summary>
        /// Initializes an instance of the <see cref="ThrowStatement" /> class.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        public ThrowStatement(RuntimeObject parent)
            : base(parent)
        {
        }
    }
}

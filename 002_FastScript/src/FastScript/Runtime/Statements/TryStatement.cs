/*
 * Executes try/catch/finally. An exception from the body is offered to the catch clauses in order,
 * and the first matching clause runs and its state is returned. With no match, the exception is
 * rethrown.
 */
using System;
using System.Collections.Generic;

namespace FastScript.Runtime.Statements
{
    public class TryStatement : Statement
    {
        public Statement Statement { get; set; }

        public List<CatchStatement> CatchStatements { get; }

        public Statement FinallyStatement { get; set; }

        public override State Execute(DataContext context)
        {
            try
            {
                return Execute(Statement, context);
            }
            catch (Exception e)
            {
                for (var i = 0; i < CatchStatements.Count; i++)
                {
                    var s = CatchStatements[i];
                    if (s != null && s.Match(context, e))
                    {
                        return s.Execute(context);
                    }
                }

                // A bare throw keeps the original exception and its stack trace.
                throw;
            }
            finally
            {
                // The finally statement runs on every path, after the chosen catch clause, and its
                // own state is discarded.
                Execute(FinallyStatement, context);
            }
        }

        /// <summary>
        /// Initializes an instance of the <see cref="TryStatement" /> class.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        public TryStatement(RuntimeObject parent)
            : base(parent)
        {
            CatchStatements = new List<CatchStatement>();
        }
    }
}

/*
 * Runs a foreach loop over whatever IEnumerable the expression returns, writing each element into
 * the loop variable. Each element is first converted by a cached implicit cast if
 * InitImplicitCastOp was called. Break, Continue and Return from the body are honored, and the
 * enumerator is disposed when it implements IDisposable.
 */
using System;
using System.Collections;
using FastScript.Runtime.Operations;
using FastScript.Runtime.Types;

namespace FastScript.Runtime.Statements
{
    public class ForEachStatement : LoopStatement
    {
        private ImplicitCastOp _implicitCastOp;

        public Variable Variable { get; set; }

        public override State Execute(DataContext context)
        {
            if (Variable == null)
                throw new ArgumentNullException(nameof(Variable));

            if (Expression == null)
                throw new ArgumentNullException(nameof(Expression));

            // A value that is not IEnumerable fails this cast with InvalidCastException; a null
            // value reaches the ArgumentException below.
            IEnumerable enumerable = (IEnumerable)Expression.GetValue(context);
            if (enumerable == null)
                throw new ArgumentException("Expression must return IEnumerable", "Expression");

            IEnumerator enumerator = enumerable.GetEnumerator();
            // The finally disposes the enumerator on normal completion, on break or return, and
            // when the body throws.
            try
            {
                while (enumerator.MoveNext())
                {
                    Variable.SetValue(context, _implicitCastOp != null ? _implicitCastOp.GetValue(enumerator.Current) : enumerator.Current);
                    State state = Execute(Statement, context);
                    if (state == State.Break)
                        break;
                    if (state == State.Continue)
                        continue;
                    if (state == State.Return)
                        return state;
                }
            }
            finally
            {
                (enumerator as IDisposable)?.Dispose();
            }

            return State.None;
        }

        public void InitImplicitCastOp(TypeInfo sourceType, TypeInfo targetType)
        {
            // Only the first call sets the cast; later calls leave it unchanged.
            _implicitCastOp ??= new ImplicitCastOp(sourceType, targetType);
        }

        /// <summary>
        /// Initializes an instance of the <see cref="ForEachStatement" /> class.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        public ForEachStatement(RuntimeObject parent)
            : base(parent)
        {
        }
    }
}

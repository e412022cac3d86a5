/*
 * Executes a using statement over either a list of variable declarations or a single expression.
 * Each declaration is executed in turn and each non-null variable value is collected. When the
 * body ends, by any path, the values are disposed in reverse order. Disposal covers IDisposable
 * objects and DataContext instances whose owning script type implements IDisposable through a
 * script method.
 */
using System;
using System.Collections.Generic;
using FastScript.Runtime.Types;

namespace FastScript.Runtime.Statements
{
    public class UsingStatement : ScopedStatement
    {
        public StatementList VariableDeclarators { get; set; }

        public Expression Expression { get; set; }

        public Statement Statement { get; set; }

        public override State Execute(DataContext context)
        {
            if (VariableDeclarators == null && Expression == null)
                throw new ArgumentNullException("Either VariableDeclarators or Expression must be set");

            object disposable = null;
            List<object> disposables = null;
            try
            {
                if (VariableDeclarators != null)
                {
                    foreach (var d in VariableDeclarators.Statements)
                    {
                        // Only DeclarationStatement entries are executed; any other statement in
                        // the list is skipped.
                        if (d is not DeclarationStatement ds)
                            continue;

                        ds.Execute(context);
                        if (ds.Variable.GetValue(context) is not { } stmtDisposable)
                            continue;

                        // The first value goes in disposable and the rest go in disposables.
                        // Example: declarations a, b, c are disposed as c, then b, then a.
                        if (disposable == null)
                            disposable = stmtDisposable;
                        else
                        {
                            disposables ??= new List<object>();
                            disposables.Add(stmtDisposable);
                        }
                    }
                }
                else
                {
                    disposable = Expression.GetValue(context);
                }

                return Execute(Statement, context);
            }
            finally
            {
                // Values collected before a failing declaration or body are still disposed.
                if (disposables != null)
                    for (int i = disposables.Count - 1; i >= 0; i--)
                        Dispose(disposables[i]);

                Dispose(disposable);
            }
        }

        /// <summary>
        /// Initializes an instance of the <see cref="UsingStatement" /> class.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        public UsingStatement(RuntimeObject parent)
            : base(parent)
        {
        }

        internal static void Dispose(object value)
        {
            if (value is IDisposable d)
            {
                d.Dispose();
                return;
            }

            // For a DataContext, the Dispose implementation is found in the owner type's interface
            // table. When that method is virtual, the override in its virtual table slot is used
            // instead, and it is then invoked on the instance. Values that are neither kind,
            // including null, are ignored.
            if (value is DataContext ctx)
            {
                var owner = ctx.FindOwner<ScriptTypeInfo>();
                var typeDispose = owner.IMT.GetImplementation(owner.ToType(typeof(IDisposable)).Find("Dispose") as IInterfaceMember) as ScriptMethodInfo;
                if (typeDispose != null && typeDispose.IsVirtual)
                    typeDispose = owner.VMT.Get(((IVirtualMember)typeDispose).VmtSlot) as ScriptMethodInfo;
                typeDispose?.Invoke(ctx, null);
                return;
            }
        }
    }
}

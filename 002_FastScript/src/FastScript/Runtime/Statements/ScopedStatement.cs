/*
 * Base for statements that own a name scope, each holding its own NameScopeItems bound to itself.
 */
namespace FastScript.Runtime.Statements
{
    public abstract class ScopedStatement : Statement, INameScope
    {
        public NameScopeItems Items { get; }

        public ScopedStatement(RuntimeObject parent)
            : base(parent)
        {
            Items = new NameScopeItems(this);
        }
    }
}

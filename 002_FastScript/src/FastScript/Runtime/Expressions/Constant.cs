using FastScript.Runtime.Types;

namespace FastScript.Runtime.Expressions
{
    /// <summary>A local constant: a named value that is found like a local variable.</summary>
    public class Constant : LiteralExpression, INamedItem
    {
        public string Name { get; }

        internal override bool Match(SearchFlags flags)
        {
            return (flags & SearchFlags.MethodLocalItem) != 0;
        }

        public Constant(RuntimeObject parent, string name, TypeInfo type, object value) : base(parent, type, value)
        {
            Name = name;
            this.AddToScope();
        }
    }
}

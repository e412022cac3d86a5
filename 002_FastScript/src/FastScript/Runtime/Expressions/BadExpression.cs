/*
 * Represents an expression that failed to bind: its type is TypeInfo.Bad, it reports itself
 * constant and not readonly, and it evaluates to null.
 */
namespace FastScript.Runtime.Expressions
{
    public class BadExpression: Expression
    {
        public override Types.TypeInfo Type
        => Types.TypeInfo.Bad;

        public override bool IsConstant
        {
            get
            {
                return true;
            }
        }

        public override bool IsReadonly(RuntimeObject caller)
        {
            return false;
        }

        public override object GetValue(DataContext context)
        {
            return null;
        }

        public BadExpression(RuntimeObject parent) : base(parent)
        {
        }
    }
}

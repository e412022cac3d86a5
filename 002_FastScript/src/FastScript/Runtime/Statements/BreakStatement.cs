/*
 * Executing this statement does nothing but return State.Break to its caller.
 */
namespace FastScript.Runtime.Statements
{
  public class BreakStatement : Statement
  {
    public override State Execute(DataContext context)
    {
      return State.Break;
    }

    public BreakStatement(RuntimeObject parent) :
      base(parent)
    {

    }
  }
}

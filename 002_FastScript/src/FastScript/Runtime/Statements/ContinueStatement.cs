/*
 * Executing this statement does nothing but return State.Continue to its caller.
 */
namespace FastScript.Runtime.Statements
{
  public class ContinueStatement : Statement
  {
    public override State Execute(DataContext context)
    {
      return State.Continue;
    }

    public ContinueStatement(RuntimeObject parent) :
      base(parent)
    {

    }
  }
}

/*
 * A statement list that is also a name scope, keeping the names declared inside the block in
 * Items.
 */
using FastScript.Runtime.Types;

namespace FastScript.Runtime.Statements
{
  public class BlockStatement : StatementList, INameScope
  {
    public NameScopeItems Items { get; }

    public BlockStatement(RuntimeObject parent) :
      base(parent)
    {
      Items = new NameScopeItems(this);
    }
  }
}

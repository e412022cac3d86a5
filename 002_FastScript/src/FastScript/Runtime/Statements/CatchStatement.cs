/*
 * One catch clause. Match tests whether a thrown exception can be assigned to the system type of
 * the declared exception variable. On a match it stores the exception in that variable before
 * Execute runs the clause body.
 */
using System;
using FastScript.Runtime.Types;

namespace FastScript.Runtime.Statements
{
  public class CatchStatement : ScopedStatement
  {
    public Variable Exception { get; set; }

    public Statement Statement { get; set; }

    public override State Execute(DataContext context)
    {
      return Execute(Statement, context);
    }

    public bool Match(DataContext context, Exception e)
    {
      if (Exception == null)
        throw new ArgumentNullException("Exception");

      // A variable type with no system type gives null here, which compares unequal to true, so it
      // never matches.
      var match = Exception.Type.UnderlyingSystemType?.IsAssignableFrom(e.GetType()) == true;
      if (match)
        Exception.SetValue(context, e);
      return match;
    }

    public CatchStatement(RuntimeObject parent) :
      base(parent)
    {

    }
  }
}

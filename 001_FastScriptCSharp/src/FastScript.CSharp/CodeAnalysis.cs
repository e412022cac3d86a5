/*
 * Checks definite assignment over a script method's body by walking its statements and expressions
 * while tracking, for each variable, whether it is certainly assigned on the current path, plus a
 * reachability flag. A condition splits the state into separate when-true and when-false copies,
 * and join points merge paths by intersection. States at break, continue and local-function return
 * are collected in lists and merged where control resumes. It reports cs128 for an unassigned
 * read, cs127 for an unassigned out parameter at a return, cs117 when a non-void body's end is
 * reachable and cs126 when a switch section's end is reachable.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using FastScript.Runtime;
using FastScript.Runtime.Expressions;
using FastScript.Runtime.Operations;
using FastScript.Runtime.Statements;
using FastScript.Runtime.Types;
using FastScript.Runtime.Utils;

namespace FastScript.CSharp
{
  internal class CodeAnalysis
  {
    /// <summary>
    /// A fresh instance is created for each method because all traversal state lives in instance
    /// fields; the result is true when any error was reported.
    /// </summary>
    public static bool AnalyseMethod(ScriptMethodInfo method)
    {
      return new CodeAnalysis().Analyse(method);
    }

    /// <summary>
    /// _returns is not set here and stays null; it is only touched after a local-function call has
    /// installed a list, which is exactly when _visitingMethods is non-empty.
    /// </summary>
    private bool Analyse(ScriptMethodInfo method)
    {
      _breaks = new List<LocalState>();
      _continues = new List<LocalState>();
      _variables = method.Variables;
      SetState(LocalState.Empty(_variables.Count));

      // This must run before the body is visited: every parameter except out starts assigned,
      // while out parameters must be written before each return.
      MakeParametersAssigned();

      Visit(method.Body);

      // A reachable end means control can fall off the body, which acts as an implicit return, so
      // out parameters are checked against this final state.
      if (_state.Reachable)
      {
        // This happens for the implicit return at the end of a void method.
        if (!method.IsVoid)
        {
          method.Error("cs117");
          _error = true;
        }
        Return(method);
      }

      return _error;
    }

    private void MakeParametersAssigned()
    {
      for (int i = 0; i < _variables.Count; i++)
      {
        if (_variables[i] is Parameter parameter && parameter.Modifier != ParameterModifier.Out)
          _state[i] = true;
      }
    }


    #region Conditional state

    /// <summary>
    /// Returns null for a null expression, a non-constant one, or a constant that is not a bool, so
    /// callers treat those as unknown.
    /// </summary>
    private bool? ConstantBool(Expression expression)
    {
      if (expression is not null && expression.IsConstant)
      {
        object value = expression.GetValue(null);
        if (value is bool)
          return (bool)value;
      }

      return null;
    }

    /// <summary>
    /// While split, _state is default, so its Reachable is false and every Visit returns at once;
    /// callers must SetState or Unsplit before visiting more code.
    /// </summary>
    private void SetConditionalState(LocalState whenTrue, LocalState whenFalse)
    {
      _isConditionalState = true;
      _state = default;
      _stateWhenTrue = whenTrue;
      _stateWhenFalse = whenFalse;
    }

    private void SetState(LocalState newState)
    {
      _isConditionalState = false;
      _state = newState;
      _stateWhenTrue = _stateWhenFalse = default;
    }

    /// <summary>
    /// whenFalse receives a clone so the two branches can be updated independently.
    /// </summary>
    private void Split()
    {
      if (!_isConditionalState)
      {
        SetConditionalState(_state, _state.Clone());
      }
    }

    /// <summary>
    /// Joins both branches: a variable stays assigned only if both branches assigned it, and an
    /// unreachable branch is ignored by IntersectWith.
    /// </summary>
    private void Unsplit()
    {
      if (_isConditionalState)
      {
        _stateWhenTrue.IntersectWith(_stateWhenFalse);
        SetState(_stateWhenTrue);
      }
    }

    #endregion

    /// <summary>
    /// No bits set and not reachable; when intersected with a reachable state, the reachable state
    /// wins, so this acts as the neutral starting point for joins.
    /// </summary>
    private LocalState UnreachableState()
    {
      return LocalState.Unreachable(_variables.Count);
    }

    private void SetUnreachable()
    {
      _state.Reachable = false;
    }

    /// <summary>
    /// &amp;&amp; and || are routed so their per-branch states stay split instead of being merged.
    /// A null condition, as in for(;;), counts as true. Example: while (true) gets an unreachable
    /// false state, so code after the loop is reachable only through a break.
    /// </summary>
    private void VisitCondition(Expression expr)
    {
      if (expr is BinaryOperation op && (op.Op == BinaryOp.LogicalAnd || op.Op == BinaryOp.LogicalOr))
        VisitBinaryLogicalOperation(op);
      else
        Visit(expr);
      // Constant conditions replace the split with one reachable and one unreachable branch, after
      // first merging any split left by a logical operator.
      bool? constant = ConstantBool(expr);
      if (expr is null || constant == true)
      {
        Unsplit();
        SetConditionalState(_state, UnreachableState());
      }
      else if (constant == false)
      {
        Unsplit();
        SetConditionalState(UnreachableState(), _state);
      }
      // Only splits when still unsplit, so a non-constant plain expression gets two copies and the
      // constant or logical cases keep the branches just set.
      Split();
    }

    /// <summary>
    /// Intersects the current state, which represents a control-flow path that ended with a continue statement,
    /// with all other states that ended with a continue statement in loops that aren't nested within this loop.
    /// </summary>
    private void IntersectWithContinueStates()
    {
      // _continues is replaced with a fresh list by each loop visitor, so this merges the continue
      // states collected for the loop currently being visited.
      foreach (LocalState state in _continues)
      {
        _state.IntersectWith(state);
      }
    }

    /// <summary>
    /// Reads in unreachable code are never reported. Variables not found in _variables (index -1)
    /// are ignored.
    /// </summary>
    private void Read(VariableAccessExpression expr)
    {
      if (!_state.Reachable)
        return;

      Variable variable = expr.Variable;
      int i = _variables.IndexOf(variable);
      if (i != -1 && !_state[i])
      {
        expr.Error("cs128", variable.Name);
        // Setting the bit stops the same variable from being reported again later on this path.
        _state[i] = true; // mark as error
        _error = true;
      }
    }

    private void Write(Variable variable)
    {
      if (!_state.Reachable)
        return;

      int i = _variables.IndexOf(variable);
      if (i != -1)
        _state[i] = true;
    }

    /// <summary>
    /// The error is attached to the given object, which is the return statement or, for the
    /// implicit return at the end of the body, the method itself.
    /// </summary>
    private void Return(RuntimeObject returnStmtOrMethod)
    {
      for (int i = 0; i < _variables.Count; i++)
      {
        if (_variables[i] is Parameter parameter && parameter.Modifier == ParameterModifier.Out && !_state[i])
        {
          returnStmtOrMethod.Error("cs127", parameter.Name);
          _error = true;
        }
      }
    }

    #region Visit Expression

    /// <summary>
    /// Unreachable or split state skips the whole subtree; any type not listed, including null,
    /// falls through to VisitOperation.
    /// </summary>
    private void Visit(Expression expr)
    {
      if (!_state.Reachable)
        return;

      switch (expr)
      {
        case ArrayAccessExpression e: VisitArrayAccessExpression(e); break;
        case ArrayCreationExpression e: VisitArrayCreationExpression(e); break;
        case ConstructorCallExpression e: VisitConstructorCallExpression(e); break;
        case DelegateCallExpression e: VisitDelegateCallExpression(e); break;
        case FieldAccessExpression e: VisitFieldAccessExpression(e); break;
        case MethodCallExpression e: VisitMethodCallExpression(e); break;
        case PropertyAccessExpression e: VisitPropertyAccessExpression(e); break;
        case VariableAccessExpression e: VisitVariableAccessExpression(e); break;
        default: VisitOperation(expr); break;
      }
    }

    /// <summary>
    /// Two passes mean an out argument does not count as assigned while the other arguments are
    /// evaluated. Example: F(out x, x) with x unassigned reports x, because the read happens in
    /// pass one and the write only in pass two.
    /// </summary>
    private void VisitArguments(Expression[] arguments)
    {
      if (arguments is null || arguments.Length == 0)
        return;

      // First visit all non-out arguments and later all out arguments.
      foreach (Expression expr in arguments)
      {
        if (expr is ArgumentExpression argExpr)
          VisitArgumentExpression(argExpr, write: false);
        else
          Visit(expr);
      }

      foreach (Expression expr in arguments)
      {
        if (expr is ArgumentExpression argExpr)
          VisitArgumentExpression(argExpr, write: true);
      }
    }

    /// <summary>
    /// Only an out argument that is a plain variable or variable access is treated as a pure write.
    /// Every other argument, including ref ones and out targets such as fields, is visited as a
    /// read in the first pass.
    /// </summary>
    private void VisitArgumentExpression(ArgumentExpression expr, bool write)
    {
      if (expr.Modifier == ParameterModifier.Out)
      {
        if (expr.Expression is Variable variable)
        {
          if (write)
            Write(variable);
          return;
        }

        if (expr.Expression is VariableAccessExpression varExpr)
        {
          if (write)
            Write(varExpr.Variable);
          return;
        }
      }

      if (!write) 
        Visit(expr.Expression);
    }

    private void VisitArrayAccessExpression(ArrayAccessExpression expr)
    {
      Visit(expr.Expression);
      VisitArguments(expr.Arguments);
    }

    private void VisitArrayCreationExpression(ArrayCreationExpression expr)
    {
      VisitArguments(expr.Arguments);
      if (expr.Initializers != null)
      {
        foreach (Expression element in expr.Initializers)
          Visit(element);
      }
    }

    private void VisitConstructorCallExpression(ConstructorCallExpression expr)
    {
      VisitArguments(expr.Arguments);
    }

    private void VisitDelegateCallExpression(DelegateCallExpression expr)
    {
      VisitArguments(expr.Arguments);
    }

    private void VisitFieldAccessExpression(FieldAccessExpression expr)
    {
      Visit(expr.Expression);
    }

    /// <summary>
    /// A local function's body is analysed inline at each call, after the arguments, so its reads
    /// are checked against the caller's state at that point and its assignments count for the
    /// caller.
    /// </summary>
    private void VisitMethodCallExpression(MethodCallExpression expr)
    {
      Visit(expr.Expression);
      VisitArguments(expr.Arguments);

      // A call to a local function that is already being analysed higher up is skipped, which
      // stops recursion from looping.
      if (expr.Method is ScriptMethodInfo method && method.IsLocalFunction)
      {
        // Check for recursion.
        if (_visitingMethods.Contains(method))
          return;

        // _returns is swapped so each inlined body collects its own return states, and nested
        // calls restore the outer list afterwards.
        var returns = _returns;
        _returns = new List<LocalState>();
        _visitingMethods.Add(method);
        Visit(method.Body);
        _visitingMethods.Remove(method);
        // a return in the local function goes back to the caller
        foreach (var state in _returns)
          _state.IntersectWith(state);
        // After a call, execution continues in the caller even if the body always returned or
        // threw, so the state is forced back to reachable.
        _state.Reachable = true;
        _returns = returns;
      }
    }

    private void VisitPropertyAccessExpression(PropertyAccessExpression expr)
    {
      Visit(expr.Expression);
      VisitArguments(expr.Arguments);
    }

    private void VisitVariableAccessExpression(VariableAccessExpression expr)
    {
      Read(expr);
    }

    #endregion

    #region Visit Operation

    private void VisitOperation(Expression op)
    {
      if (!_state.Reachable)
        return;

      switch (op)
      {
        case AsOperation operation: VisitAsOperation(operation); break;
        case AssignmentOperation operation: VisitAssignmentOperation(operation); break;
        case CompoundAssignmentOperation operation: VisitCompoundAssignmentOperation(operation); break;
        case ExplicitCastOperation operation: VisitCastOperation(operation); break;
        case ImplicitCastOperation operation: VisitImplicitCastOperation(operation); break;
        case IsOperation operation: VisitIsOperation(operation); break;
        case NullCoalescingAssignmentOperation operation: VisitNullCoalescingAssignmentOperation(operation); break;
        case NullCoalescingOperation operation: VisitNullCoalescingOperation(operation); break;
        case TernaryOperation operation: VisitTernaryOperation(operation); break;
        case UnaryOperation operation: VisitUnaryOperation(operation); break;
        case BinaryOperation operation: VisitBinaryOperation(operation); break;
        // All bits are set so that a broken expression does not cause follow-on
        // unassigned-variable errors on this path.
        case BadExpression: _state.Bits = BitVector.AllSet(_state.Capacity); break; // after an error, report no unassigned variables
      }
    }

    private void VisitAsOperation(AsOperation op)
    {
      Visit(op.Operand);
    }

    private void VisitAssignmentOperation(AssignmentOperation op)
    {
      // Note that we visit the right side first,
      // because this matches execution order more accurately.
      Visit(op.Right);
      // A plain variable on the left is only written; other targets, such as fields or array
      // elements, have their subexpressions visited as reads.
      if (op.Left is VariableAccessExpression varExpr)
        Write(varExpr.Variable);
      else 
        Visit(op.Left);
    }

    private void VisitCastOperation(ExplicitCastOperation op)
    {
      Visit(op.Operand);
    }

    private void VisitCompoundAssignmentOperation(CompoundAssignmentOperation op)
    {
      // The left side is read first, so x += 1 with x unassigned is reported, and the left side is
      // not marked written.
      Visit(op.Left);
      Visit(op.Right);
    }

    private void VisitImplicitCastOperation(ImplicitCastOperation op)
    {
      Visit(op.Operand);
    }

    private void VisitIsOperation(IsOperation op)
    {
      Visit(op.Operand);
      // The pattern variable is marked assigned after the operand is visited.
      if (op.Variable != null)
        Write(op.Variable);
    }

    private void VisitNullCoalescingOperation(NullCoalescingOperation op)
    {
      Visit(op.Left);
      Visit(op.Right);
    }

    private void VisitNullCoalescingAssignmentOperation(NullCoalescingAssignmentOperation op)
    {
      Visit(op.Left);
      Visit(op.Right);
    }

    private void VisitTernaryOperation(TernaryOperation op)
    {
      VisitCondition(op.Condition);
      // The branch states are captured before SetState clears them.
      LocalState stateWhenTrue = _stateWhenTrue, stateWhenFalse = _stateWhenFalse;
      bool? condition = ConstantBool(op.Condition);
      // With a constant condition, the dead arm is visited first from its unreachable state, where
      // Visit does nothing, and the live arm last, so the final state is the live arm's.
      if (condition == true)
      {
        SetState(stateWhenFalse);
        Visit(op.Right);
        SetState(stateWhenTrue);
        Visit(op.Left);
      }
      else if (condition == false)
      {
        SetState(stateWhenTrue);
        Visit(op.Left);
        SetState(stateWhenFalse);
        Visit(op.Right);
      }
      else
      {
        // Each arm starts from its branch of the condition, and the results are intersected, so a
        // variable counts as assigned after ?: only if both arms assign it.
        SetState(stateWhenTrue);
        Visit(op.Left);
        Unsplit();
        stateWhenTrue = _state;

        SetState(stateWhenFalse);
        Visit(op.Right);
        Unsplit();

        _state.IntersectWith(stateWhenTrue);
      }
    }

    private void VisitUnaryOperation(UnaryOperation op)
    {
      Visit(op.Operand);
    }

    private void VisitBinaryOperation(BinaryOperation op)
    {
      if (op.Op == BinaryOp.LogicalAnd || op.Op == BinaryOp.LogicalOr)
      {
        // In a value context the && or || result is not branched on, so the split branches are
        // merged immediately.
        VisitBinaryLogicalOperation(op);
        Unsplit();
      }
      else
      {
        Visit(op.Left);
        Visit(op.Right);
      }
    }

    /// <summary>
    /// For a &amp;&amp; b, b is analysed only in a's true state; the true result is b's true state,
    /// and the false result is a's false state intersected with b's false state. || mirrors this.
    /// Example: if (p &amp;&amp; TryGet(out y)) assigns y in the then-branch only.
    /// </summary>
    private void VisitBinaryLogicalOperation(BinaryOperation op)
    {
      bool isAnd = op.Op == BinaryOp.LogicalAnd;

      VisitCondition(op.Left);
      var trueLocalsLeft = _stateWhenTrue;
      var falseLocalsLeft = _stateWhenFalse;

      SetState(isAnd ? trueLocalsLeft : falseLocalsLeft);
      VisitCondition(op.Right);
      var trueLocalsRight = _stateWhenTrue;
      var falseLocalsRight = _stateWhenFalse;

      LocalState trueLocals, falseLocals;
      if (isAnd)
      {
        falseLocals = falseLocalsRight;
        falseLocals.IntersectWith(falseLocalsLeft);
        trueLocals = trueLocalsRight;
      }
      else
      {
        falseLocals = falseLocalsRight;
        trueLocals = trueLocalsRight;
        trueLocals.IntersectWith(trueLocalsLeft);
      }
      SetConditionalState(trueLocals, falseLocals);
    }

    #endregion

    #region Visit Statements

    /// <summary>
    /// Statement types not listed, and null such as a missing else, are ignored, leaving the state
    /// unchanged.
    /// </summary>
    private void Visit(Statement stmt)
    {
      if (!_state.Reachable)
        return;

      switch (stmt)
      {
        case BreakStatement s: VisitBreakStatement(s); break;
        case CaseStatement s: VisitCaseStatement(s); break;
        case CatchStatement s: VisitCatchStatement(s); break;
        case ContinueStatement s: VisitContinueStatement(s); break;
        case DeclarationStatement s: VisitDeclarationStatement(s); break;
        case DoWhileStatement s: VisitDoWhileStatement(s); break;
        case ExpressionStatement s: VisitExpressionStatement(s); break;
        case ForStatement s: VisitForStatement(s); break;
        case ForEachStatement s: VisitForeachStatement(s); break;
        case IfStatement s: VisitIfStatement(s); break;
        case ReturnStatement s: VisitReturnStatement(s); break;
        case StatementList s: VisitStatementList(s); break;
        case SwitchStatement s: VisitSwitchStatement(s); break;
        case ThrowStatement s: VisitThrowStatement(s); break;
        case TryStatement s: VisitTryStatement(s); break;
        case UsingStatement s: VisitUsingStatement(s); break;
        case WhileStatement s: VisitWhileStatement(s); break;
      }
    }

    /// <summary>
    /// A snapshot of the state at the break is kept for the enclosing loop or switch to merge at
    /// its exit, and the code after the break becomes unreachable.
    /// </summary>
    private void VisitBreakStatement(BreakStatement breakStmt)
    {
      _breaks.Add(_state.Clone());
      SetUnreachable();
    }

    private void VisitCaseStatement(CaseStatement caseStmt)
    {
      Visit(caseStmt.Statement);
    }

    private void VisitCatchStatement(CatchStatement catchStmt)
    {
      // The catch variable is assigned on entry to the catch block.
      Write(catchStmt.Exception);
      Visit(catchStmt.Statement);
    }

    private void VisitContinueStatement(ContinueStatement continueStmt)
    {
      _continues.Add(_state.Clone());
      SetUnreachable();
    }

    /// <summary>
    /// A declaration without an initializer leaves the variable unassigned.
    /// </summary>
    private void VisitDeclarationStatement(DeclarationStatement declStmt)
    {
      if (declStmt.Expression != null)
      {
        Visit(declStmt.Expression);
        Write(declStmt.Variable);
      }
    }

    /// <summary>
    /// The body always runs once, so its assignments survive the loop. Continues are merged before
    /// the condition because continue jumps to it, and the exit is the condition's false state
    /// merged with the breaks.
    /// </summary>
    private void VisitDoWhileStatement(DoWhileStatement doStmt)
    {
      var breaks = _breaks;
      var continues = _continues;
      _breaks = new List<LocalState>();
      _continues = new List<LocalState>();

      Visit(doStmt.Statement);
      IntersectWithContinueStates();
      VisitCondition(doStmt.Expression);
      SetState(_stateWhenFalse);
      IntersectWithBreakStates();

      _breaks = breaks;
      _continues = continues;
    }

    /// <summary>
    /// If the current state is unreachable, for example after while (true), the first reachable
    /// break supplies the bits and makes the exit reachable.
    /// </summary>
    private void IntersectWithBreakStates()
    {
      foreach (var state in _breaks)
      {
        _state.IntersectWith(state);
      }
    }

    private void VisitExpressionStatement(ExpressionStatement exprStmt)
    {
      Visit(exprStmt.Expression);
    }

    /// <summary>
    /// The body may run zero times, so the exit starts from the condition's false state and the
    /// body's assignments do not carry past the loop; continue states are merged before the
    /// iterator.
    /// </summary>
    private void VisitForStatement(ForStatement forStmt)
    {
      var breaks = _breaks;
      var continues = _continues;
      _breaks = new List<LocalState>();
      _continues = new List<LocalState>();

      Visit(forStmt.Initializer);
      VisitCondition(forStmt.Expression);
      var trueState = _stateWhenTrue;
      var falseState = _stateWhenFalse;
      SetState(trueState);
      Visit(forStmt.Statement);
      IntersectWithContinueStates();
      Visit(forStmt.Iterator);
      SetState(falseState);
      IntersectWithBreakStates();

      _breaks = breaks;
      _continues = continues;
    }

    private void VisitForeachStatement(ForEachStatement foreachStmt)
    {
      var breaks = _breaks;
      var continues = _continues;
      _breaks = new List<LocalState>();
      _continues = new List<LocalState>();

      Visit(foreachStmt.Expression);
      // The loop variable is assigned before the body. The exit state is the state before the
      // body, because the body may not run, so breaks and continues collected inside are not used.
      Write(foreachStmt.Variable);
      var falseState = _state.Clone();
      Visit(foreachStmt.Statement);
      SetState(falseState);

      _breaks = breaks;
      _continues = continues;
    }

    /// <summary>
    /// Example: if x is assigned only in the then-branch and there is no else, the false state
    /// lacks x, so after the intersection x is unassigned.
    /// </summary>
    private void VisitIfStatement(IfStatement ifStmt)
    {
      VisitCondition(ifStmt.Expression);
      LocalState stateWhenTrue = _stateWhenTrue, stateWhenFalse = _stateWhenFalse;

      SetState(stateWhenTrue);
      Visit(ifStmt.Statement);
      stateWhenTrue = _state;

      SetState(stateWhenFalse);
      Visit(ifStmt.ElseStatement);

      _state.IntersectWith(stateWhenTrue);
    }

    /// <summary>
    /// Inside an inlined local function, the state is saved for the caller instead of checking out
    /// parameters, because those belong to the outer method.
    /// </summary>
    private void VisitReturnStatement(ReturnStatement returnStmt)
    {
      Visit(returnStmt.Expression);
      if (_visitingMethods.Count > 0)
        _returns.Add(_state.Clone());
      else
        Return(returnStmt);
      SetUnreachable();
    }

    /// <summary>
    /// Stopping at the first statement that ends reachability also keeps unreachable code from
    /// being checked.
    /// </summary>
    private void VisitStatementList(StatementList stmtList)
    {
      foreach (Statement stmt in stmtList.Statements)
      {
        Visit(stmt);
        if (!_state.Reachable)
        {
          // None of the following statements will be reachable either. Stop visiting.
          break;
        }
      }
    }

    /// <summary>
    /// Skips case entries whose Statement is the same object as the one just yielded, so a section
    /// reached through several adjacent entries is visited once; the default section comes last.
    /// </summary>
    internal static IEnumerable<Statement> EnumerateSwitchStatements(SwitchStatement switchStmt)
    {
      Statement previous = null;
      foreach (var caseStmt in switchStmt.CaseStatements)
      {
        if (caseStmt.Statement == previous)
          continue;

        previous = caseStmt.Statement;
        yield return caseStmt;
      }

      if (switchStmt.DefaultStatement is not null)
      {
        yield return switchStmt.DefaultStatement;
      }
    }

    /// <summary>
    /// Each section starts from a copy of the entry state. The exit is the intersection of
    /// reachable section ends and break states, starting from unreachable so that sections which
    /// return or throw do not count. _continues is left alone, so continue targets the enclosing
    /// loop.
    /// </summary>
    private void VisitSwitchStatement(SwitchStatement switchStmt)
    {
      var breaks = _breaks;
      Visit(switchStmt.Expression);
      LocalState entryState = _state.Clone();
      var exitState = UnreachableState();

      foreach (Statement statement in EnumerateSwitchStatements(switchStmt))
      {
        _breaks = new List<LocalState>();
        SetState(entryState.Clone());
        Visit(statement);

        if (_state.Reachable)
        {
          statement.Error("cs126");
          _error = true;
        }
        IntersectWithBreakStates();
        exitState.IntersectWith(_state);
        if (_breaks.Count > 0)
          exitState.Reachable = true;
      }

      // Without a default, no section may run, so the state after the switch is the entry state.
      _state = switchStmt.DefaultStatement == null ? entryState : exitState;
      _breaks = breaks;
    }

    private void VisitThrowStatement(ThrowStatement throwStmt)
    {
      Visit(throwStmt.Expression);
      // All bits are set so that when this state is intersected with another unreachable state, no
      // variable is wrongly cleared.
      SetState(LocalState.UnreachableAllSet(_variables.Count));
    }

    /// <summary>
    /// Each catch block starts from the state before the try, since an exception can occur before
    /// any assignment in the try block. The end state is the try end intersected with every catch
    /// end.
    /// </summary>
    private void VisitTryStatement(TryStatement tryStmt)
    {
      LocalState tryState = _state.Clone();
      Visit(tryStmt.Statement);
      LocalState endState = _state.Clone();

      foreach (CatchStatement catchStmt in tryStmt.CatchStatements)
      {
        SetState(tryState.Clone());
        Visit(catchStmt);
        endState.IntersectWith(_state);
      }

      // Note that a try statement is reachable from its end 
      // and from its catch blocks, but not from the finally block.
      // The finally block may run from any point of the try block, so it starts from the state before it.
      SetState(tryState);
      Visit(tryStmt.FinallyStatement);
      // The finally block always runs, so anything it assigns counts as assigned afterwards; a
      // finally that cannot complete makes the whole statement's end unreachable.
      for (int i = 0; i < _variables.Count; i++)
        endState[i] |= _state[i];
      endState.Reachable &= _state.Reachable;
      SetState(endState);
    }

    /// <summary>
    /// The declarators, the expression and the body are visited in that order, with no special
    /// join.
    /// </summary>
    private void VisitUsingStatement(UsingStatement usingStmt)
    {
      Visit(usingStmt.VariableDeclarators);
      Visit(usingStmt.Expression);
      Visit(usingStmt.Statement);
    }

    private void VisitWhileStatement(WhileStatement whileStmt)
    {
      var breaks = _breaks;
      var continues = _continues;
      _breaks = new List<LocalState>();
      _continues = new List<LocalState>();

      VisitCondition(whileStmt.Expression);
      var trueState = _stateWhenTrue;
      var falseState = _stateWhenFalse;
      SetState(trueState);
      // Continue states are collected in a fresh list and then dropped, so they do not mix into
      // the enclosing loop's list.
      Visit(whileStmt.Statement);
      // Exit comes from the condition's false state plus the breaks, because the body may run zero
      // times.
      SetState(falseState);
      IntersectWithBreakStates();

      _breaks = breaks;
      _continues = continues;
    }

    #endregion

    /// <summary>
    /// Bit i is set when the variable at index i of _variables is definitely assigned on this path;
    /// Reachable tells whether the path can occur at all.
    /// </summary>
    private struct LocalState
    {
      public BitVector Bits;
      public bool Reachable;

      public bool this[int i] { get => Bits[i]; set => Bits[i] = value; }

      public int Capacity => Bits.Capacity;

      public LocalState Clone() 
      { 
        return new LocalState { Bits = Bits.Clone(), Reachable = Reachable}; 
      }

      /// <summary>
      /// An unreachable path adds nothing to a join. Example: {x} reachable intersected with {}
      /// unreachable gives {x} reachable; two reachable states keep only the shared bits.
      /// </summary>
      public void IntersectWith(LocalState other)
      {
        if (Reachable == other.Reachable)
        {
          Bits.IntersectWith(in other.Bits);
        }
        else if (other.Reachable)
        {
          Bits = other.Bits.Clone();
          Reachable = true;
        }
      }

      public static LocalState Empty(int capacity)
      {
        return new LocalState { Bits = BitVector.Create(capacity), Reachable = true };
      }

      public static LocalState UnreachableAllSet(int capacity)
      {
        return new LocalState { Bits = BitVector.AllSet(capacity), Reachable = false };
      }

      public static LocalState Unreachable(int capacity)
      {
        return new LocalState { Bits = BitVector.Create(capacity), Reachable = false };
      }
    }

    /// <summary>
    /// The order of this collection fixes each variable's bit index in every LocalState.
    /// </summary>
    private ReadOnlyCollection<Variable> _variables;
    /// <summary>
    /// These lists hold the states at break and continue for the innermost loop or switch and are
    /// saved and restored around each one.
    /// </summary>
    private List<LocalState> _breaks;
    private List<LocalState> _continues;
    private List<LocalState> _returns;
    /// <summary>
    /// Holds the local functions currently being inlined; while it is non-empty, returns go to
    /// _returns.
    /// </summary>
    private HashSet<ScriptMethodInfo> _visitingMethods = new HashSet<ScriptMethodInfo>();
    private bool _error;
    private LocalState _state, _stateWhenTrue, _stateWhenFalse;
    /// <summary>
    /// When true, flow is carried by _stateWhenTrue and _stateWhenFalse, and _state is default and
    /// unreachable.
    /// </summary>
    private bool _isConditionalState;
  }
}

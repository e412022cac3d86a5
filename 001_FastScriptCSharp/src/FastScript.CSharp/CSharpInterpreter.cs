/*
 * Validates and rewrites a parsed C# script tree before it runs, and drives the multi-pass build
 * that produces it. Parse walks every compilation unit once per Pass value, in a fixed order, then
 * runs the type-level Check over every TypeInfo. The Check overloads come in two kinds.
 * Dispatchers pick a handler by runtime node type. Handlers validate operands first and then
 * node-specific rules. Each handler returns false at the first failure, usually after adding a
 * coded error to the shared Diagnostic list. Many handlers also replace child expressions with
 * implicit-cast or defensive-copy wrappers, so later stages see the converted nodes.
 */
using System;
using System.Collections.Generic;
using FastScript.Ast;
using FastScript.Runtime;
using FastScript.Runtime.Expressions;
using FastScript.Runtime.Operations;
using FastScript.Runtime.Statements;
using FastScript.Runtime.Types;
using FastScript.Interpreter;
using FastScript.Runtime.Utils;

namespace FastScript.CSharp
{
    public partial class CSharpInterpreter : InterpreterBase
    {
        /// <summary>
        /// Checks a plain or simple assignment. Both operands are checked first, so the right
        /// side's type is settled before the conversion test. The right side is then converted to
        /// the left side's type. If that fails, cs63 reports the source and target type names.
        /// </summary>
        private bool Check(AssignmentOperationBase o)
        {
            if (!CheckBinaryOperationBase(o))
            {
                return false;
            }
            Expression implicitCast;
            if (!TypeHelper.TryImplicitCast(o, o.Right, o.Left.Type, out implicitCast))
            {
                o.Error("cs63", new object[]
                {
                    o.Right.Type.GetName(),
                    o.Left.Type.GetName()
                });
                return false;
            }
            // The right operand is replaced by the cast result, wrapped by DefensiveCopyIfNeeded,
            // so evaluation uses the converted value and not the original node.
            o.Right = TypeHelper.DefensiveCopyIfNeeded(implicitCast);
            return true;
        }
        /// <summary>
        /// Checks an ordinary binary operator. Init(false) is called only after both operands pass,
        /// because it needs their resolved types. If no operator fits those types, the node reports
        /// cs103.
        /// </summary>
        private bool Check(BinaryOperation o)
        {
            if (!CheckBinaryOperationBase(o))
            {
                return false;
            }
            if (!o.Init(false))
            {
                o.Error("cs103");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Routes a binary-family node to its specific handler. The first type test that matches
        /// wins. If a listed type derives from BinaryOperation, moving its test below the
        /// BinaryOperation test would send it through the plain operator check instead. Nodes
        /// matching none of the types get only the shared operand checks.
        /// </summary>
        private bool Check(BinaryOperationBase o)
        {
            AssignmentOperationBase assignmentOperationBase = o as AssignmentOperationBase;
            bool result;
            if (assignmentOperationBase != null)
            {
                result = this.Check(assignmentOperationBase);
            }
            else
            {
                CompoundAssignmentOperation compoundAssignmentOperation = o as CompoundAssignmentOperation;
                if (compoundAssignmentOperation != null)
                {
                    result = this.Check(compoundAssignmentOperation);
                }
                else
                {
                    NullCoalescingOperation nullCoalescingOperation = o as NullCoalescingOperation;
                    if (nullCoalescingOperation != null)
                    {
                        result = this.Check(nullCoalescingOperation);
                    }
                    else
                    {
                        TernaryOperation ternaryOperation = o as TernaryOperation;
                        if (ternaryOperation != null)
                        {
                            result = this.Check(ternaryOperation);
                        }
                        else
                        {
                            BinaryOperation binaryOperation = o as BinaryOperation;
                            if (binaryOperation != null)
                            {
                                result = this.Check(binaryOperation);
                            }
                            else
                            {
                                result = this.CheckBinaryOperationBase(o);
                            }
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Shared operand validation for every binary-family node. A missing operand fails
        /// silently, with no error added. Otherwise event-access rules are applied to both sides
        /// before either side is checked recursively. The left side is always handled before the
        /// right, and the first failure stops the rest.
        /// </summary>
        private bool CheckBinaryOperationBase(BinaryOperationBase o)
        {
            if (o.Left == null || o.Right == null)
            {
                return false;
            }
            if (!this.CheckEventAccess(o.Left))
            {
                return false;
            }
            if (!this.CheckEventAccess(o.Right))
            {
                return false;
            }
            if (!this.Check(o.Left))
            {
                return false;
            }
            if (!this.Check(o.Right))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Handles compound assignment such as += or -=. The path splits on whether the target is
        /// an event or an ordinary variable.
        /// </summary>
        private bool Check(CompoundAssignmentOperation o)
        {
            EventAccessExpression eventAccessExpression = o.Left as EventAccessExpression;
            bool result;
            // Event targets allow only the add and subtract forms. The delegate on the right must
            // be accepted by the event's handler type. Note that this branch never calls the
            // shared operand checks; it reads o.Right.Type directly.
            if (eventAccessExpression != null)
            {
                // Any operator other than + or - on an event, for example *=, is rejected with
                // cs103.
                if (o.Op != BinaryOp.Addition && o.Op != BinaryOp.Subtract)
                {
                    o.Error("cs103");
                    result = false;
                }
                else
                {
                    // The right side must have a delegate type; anything else reports cs105.
                    DelegateInfo delegateInfo = o.Right.Type as DelegateInfo;
                    if (delegateInfo == null)
                    {
                        o.Error("cs105");
                        result = false;
                    }
                    else
                    {
                        DelegateInfo eventHandlerType = eventAccessExpression.Event.EventHandlerType;
                        // Uses assignability, not exact equality, between the delegate and the
                        // event handler type. A mismatch reports cs63 with the delegate name first
                        // and the handler type name second.
                        if (!eventHandlerType.IsAssignableFrom(delegateInfo))
                        {
                            o.Error("cs63", new object[]
                            {
                                delegateInfo.GetName(),
                                eventHandlerType.GetName()
                            });
                            result = false;
                        }
                        else
                        {
                            result = true;
                        }
                    }
                }
            }
            else
            {
                // Result is set to the left operand before the operator check runs. The computed
                // value is then stored back into that same target.
                o.Result = o.Left;
                bool flag = this.Check((BinaryOperation)o);
                // The cast is created only when the operator check succeeded and the operation's
                // type differs from the variable's type. This lets the stored value match the left
                // operand's type.
                if (flag && o.Type != o.Left.Type)
                {
                    o.CreateImplicitCast();
                }
                result = flag;
            }
            return result;
        }
        /// <summary>
        /// Checks an explicit (T)x cast. The operand is validated first, and then Init decides
        /// whether the conversion exists. If it doesn't, cs104 names the operand type and the
        /// requested type.
        /// </summary>
        private bool Check(ExplicitCastOperation o)
        {
            if (!CheckUnaryOperationBase(o))
            {
                return false;
            }
            if (!o.Init())
            {
                o.Error("cs104", new object[]
                {
                    o.Operand.Type.GetName(),
                    o.CastType.GetName()
                });
                return false;
            }
            return true;
        }
        /// <summary>
        /// Checks an implicit conversion node. The operand expression itself is passed to
        /// IsImplicitlyAssignableFrom, not only its type. A failure reports cs63 from the operand
        /// type to the cast type.
        /// </summary>
        private bool Check(ImplicitCastOperation o)
        {
            if (!CheckUnaryOperationBase(o))
            {
                return false;
            }
            if (!TypeHelper.IsImplicitlyAssignableFrom(o.CastType, o.Operand))
            {
                o.Error("cs63", new object[]
                {
                    o.Operand.Type.GetName(),
                    o.CastType.GetName()
                });
                return false;
            }
            return true;
        }
        /// <summary>
        /// Checks an 'is' test. A null IsType fails without adding an error. Once the operand
        /// passes and IsType is present, the result is true.
        /// </summary>
        private bool Check(IsOperation o)
        {
            if (!CheckUnaryOperationBase(o))
            {
                return false;
            }
            if (o.IsType == null)
            {
                return false;
            }
            if (!o.Operand.Type.IsAssignableFrom(o.IsType))
            {
                o.IsType.IsAssignableFrom(o.Operand.Type);
            }
            return true;
        }
        /// <summary>
        /// Checks a ?? expression. Both sides must pass the shared operand checks, and then Init
        /// must find a usable result type; otherwise the node reports cs103.
        /// </summary>
        private bool Check(NullCoalescingOperation o)
        {
            if (!CheckBinaryOperationBase(o))
            {
                return false;
            }
            if (!o.Init())
            {
                o.Error("cs103");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Checks the conditional operator. The left and right operands are the two branches, and
        /// Condition is held separately. A missing condition fails without an error.
        /// </summary>
        private bool Check(TernaryOperation o)
        {
            if (!CheckBinaryOperationBase(o))
            {
                return false;
            }
            if (o.Condition == null)
            {
                return false;
            }
            Expression implicitCast;
            // The condition must convert to bool, or cs106 is reported. The converted node
            // replaces Condition before Init runs.
            if (!TypeHelper.TryImplicitCast(o, o.Condition, o.ToType(typeof(bool)), out implicitCast))
            {
                o.Error("cs106");
                return false;
            }
            o.Condition = implicitCast;
            // Init decides whether the two branch types can produce a common result. If they
            // can't, for example an int branch and a string branch with no conversion between
            // them, cs151 names both branch types.
            if (!o.Init())
            {
                o.Error("cs151", new object[]
                {
                    o.Left.Type.GetName(),
                    o.Right.Type.GetName()
                });
                return false;
            }
            return true;
        }
        /// <summary>
        /// Checks ++ and -- forms. The operator check runs first, and then the operand must be
        /// writable from this node's position. The cs115 error is attached to the operand, not to
        /// the operator.
        /// </summary>
        private bool Check(UnaryModifyOperation o)
        {
            if (!this.Check((UnaryOperation)o))
            {
                return false;
            }
            if (o.Operand.IsReadonly(o))
            {
                o.Operand.Error("cs115");
                return false;
            }
            return true;
        }
        private bool Check(UnaryOperation o)
        {
            if (!CheckUnaryOperationBase(o))
            {
                return false;
            }
            if (!o.Init())
            {
                o.Error("cs103");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Routes a unary-family node to its handler by runtime type, using the first match.
        /// UnaryModifyOperation is tested before UnaryOperation so increments also get the readonly
        /// test. Nodes matching none of the types get only the shared operand checks.
        /// </summary>
        private bool Check(UnaryOperationBase o)
        {
            AsOperation asOperation = o as AsOperation;
            bool result;
            if (asOperation != null)
            {
                result = this.Check(asOperation);
            }
            else
            {
                ExplicitCastOperation explicitCastOperation = o as ExplicitCastOperation;
                if (explicitCastOperation != null)
                {
                    result = this.Check(explicitCastOperation);
                }
                else
                {
                    ImplicitCastOperation implicitCastOperation = o as ImplicitCastOperation;
                    if (implicitCastOperation != null)
                    {
                        result = this.Check(implicitCastOperation);
                    }
                    else
                    {
                        IsOperation isOperation = o as IsOperation;
                        if (isOperation != null)
                        {
                            result = this.Check(isOperation);
                        }
                        else
                        {
                            UnaryModifyOperation unaryModifyOperation = o as UnaryModifyOperation;
                            if (unaryModifyOperation != null)
                            {
                                result = this.Check(unaryModifyOperation);
                            }
                            else
                            {
                                UnaryOperation unaryOperation = o as UnaryOperation;
                                if (unaryOperation != null)
                                {
                                    result = this.Check(unaryOperation);
                                }
                                else
                                {
                                    result = this.CheckUnaryOperationBase(o);
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Shared operand validation for unary-family nodes. A null operand fails without an error.
        /// Otherwise event-access rules are applied before the recursive check.
        /// </summary>
        private bool CheckUnaryOperationBase(UnaryOperationBase o)
        {
            if (o.Operand == null)
            {
                return false;
            }
            if (!this.CheckEventAccess(o.Operand))
            {
                return false;
            }
            return this.Check(o.Operand);
        }
        /// <summary>
        /// Requires break to sit under a loop or a switch. When neither is found by
        /// FindParentOfType, cs107 is reported.
        /// </summary>
        private bool Check(BreakStatement s)
        {
            if (s.FindParentOfType<LoopStatement>() == null && s.FindParentOfType<SwitchStatement>() == null)
            {
                s.Error("cs107");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Validates a case label. A null Expression passes directly and skips all value checks.
        /// </summary>
        private bool Check(CaseStatement s)
        {
            SwitchStatement switchStatement = s.Parent as SwitchStatement;
            if (s.Expression != null)
            {
                // The label must be a compile-time constant, or cs62 is reported on it.
                if (!s.Expression.IsConstant)
                {
                    s.Expression.Error("cs62");
                    return false;
                }
                // The constant must convert implicitly to the switch expression's type. For
                // example, a string label in an int switch reports cs63.
                if (!TypeHelper.IsImplicitlyAssignableFrom(switchStatement.Expression.Type, s.Expression))
                {
                    s.Expression.Error("cs63", new object[]
                    {
                        s.Expression.Type.GetName(),
                        switchStatement.Expression.Type.GetName()
                    });
                    return false;
                }
                // InitValue computes the label's Value, which the duplicate search below needs.
                // For example, with two 'case 1:' labels, checking the second finds the first
                // matching 1 and reports cs133.
                s.InitValue();
                foreach (CaseStatement caseStatement in switchStatement.CaseStatements)
                {
                    if (caseStatement != s && caseStatement.Match(s.Value))
                    {
                        s.Expression.Error("cs133");
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Checks a catch clause's declared type. Reflection's Type.IsAssignableFrom on the
        /// underlying system type decides whether the type is, or derives from, System.Exception. A
        /// missing exception declaration fails without an error.
        /// </summary>
        private bool Check(CatchStatement s)
        {
            if (s.Exception == null)
            {
                return false;
            }
            Type underlyingSystemType = s.Exception.Type.UnderlyingSystemType;
            if (!typeof(Exception).IsAssignableFrom(underlyingSystemType))
            {
                s.Error("cs63", new object[]
                {
                    underlyingSystemType.FullName,
                    "System.Exception"
                });
                return false;
            }
            return true;
        }
        /// <summary>
        /// Requires continue to be under a loop. Unlike break, an enclosing switch alone is not
        /// enough.
        /// </summary>
        private bool Check(ContinueStatement s)
        {
            if (s.FindParentOfType<LoopStatement>() == null)
            {
                s.Error("cs107");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Validates a local declaration. A null Variable fails without an error.
        /// </summary>
        private bool Check(DeclarationStatement s)
        {
            if (s.Variable == null)
            {
                return false;
            }
            if (!this.CheckEventAccess(s.Expression))
            {
                return false;
            }
            // For var, the initializer supplies the type. 'var x;' reports cs108 and 'var x =
            // null;' reports cs109, because neither gives a type. Otherwise SetType fixes the
            // variable to the initializer's type.
            VarVariable varVariable = s.Variable as VarVariable;
            if (varVariable != null)
            {
                if (s.Expression == null)
                {
                    s.Variable.Error("cs108");
                    return false;
                }
                if (s.Expression.Type == TypeInfo.Null)
                {
                    s.Expression.Error("cs109");
                    return false;
                }
                varVariable.SetType(s.Expression.Type);
            }
            else if (s.Expression != null)
            {
                Expression implicitCast;
                if (!TypeHelper.TryImplicitCast(s, s.Expression, s.Variable.Type, out implicitCast))
                {
                    s.Error("cs63", new object[]
                    {
                        s.Expression.Type.GetName(),
                        s.Variable.Type.GetName()
                    });
                    return false;
                }
                s.Expression = implicitCast;
            }
            // This runs on every successful path, including var declarations and declarations
            // without an initializer, so Expression is always passed through
            // DefensiveCopyIfNeeded.
            s.Expression = TypeHelper.DefensiveCopyIfNeeded(s.Expression);
            return true;
        }
        /// <summary>
        /// Checks a do-while condition. It must be present and convert to bool (cs106 otherwise),
        /// and the converted node replaces the original.
        /// </summary>
        private bool Check(DoWhileStatement s)
        {
            if (s.Expression == null)
            {
                return false;
            }
            Expression implicitCast;
            if (!TypeHelper.TryImplicitCast(s, s.Expression, s.ToType(typeof(bool)), out implicitCast))
            {
                s.Expression.Error("cs106");
                return false;
            }
            s.Expression = implicitCast;
            return true;
        }
        /// <summary>
        /// Limits which expressions may stand alone as statements. Assignments, compound
        /// assignments, delegate and method calls, increments and decrements, constructor calls and
        /// array creation are accepted. A null expression or a BadExpression also passes without a
        /// new error. Anything else, such as 'a + b;', reports cs132.
        /// </summary>
        private bool Check(ExpressionStatement s)
        {
            Expression expression = s.Expression;
            bool result;
            if (expression == null)
            {
                result = true;
            }
            else if (expression is BadExpression)
            {
                result = true;
            }
            else if (expression is AssignmentOperationBase || expression is CompoundAssignmentOperation)
            {
                result = true;
            }
            else if (expression is DelegateCallExpression)
            {
                result = true;
            }
            else if (expression is MethodCallExpression)
            {
                result = true;
            }
            else if (expression is UnaryModifyOperation)
            {
                result = true;
            }
            else if (expression is ConstructorCallExpression)
            {
                result = true;
            }
            else if (expression is ArrayCreationExpression)
            {
                result = true;
            }
            else
            {
                s.Error("cs132");
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Checks a foreach loop. The loop variable and the collection expression must both be
        /// present, or it fails without an error.
        /// </summary>
        private bool Check(ForEachStatement s)
        {
            if (s.Variable == null)
            {
                return false;
            }
            if (s.Expression == null)
            {
                return false;
            }
            // The collection must convert implicitly to the non-generic
            // System.Collections.IEnumerable, or cs63 names its type.
            if (!TypeHelper.IsImplicitlyAssignableFrom(s.ToType(typeof(System.Collections.IEnumerable)), s.Expression))
            {
                s.Expression.Error("cs63", new object[]
                {
                    s.Expression.Type.GetName(),
                    "System.Collections.IEnumerable"
                });
                return false;
            }
            // The element type is derived from the collection's type. A var loop variable simply
            // takes that element type.
            TypeInfo iEnumerableElementType = TypeHelper.GetIEnumerableElementType(s.Expression.Type);
            VarVariable varVariable = s.Variable as VarVariable;
            if (varVariable != null)
            {
                varVariable.SetType(iEnumerableElementType);
            }
            else
            {
                // An object element type skips the assignability test, so any declared variable
                // type is accepted. For example, 'foreach (string s in list)' where list yields
                // object passes here. Other element types must convert implicitly to the
                // variable's type.
                if (!iEnumerableElementType.IsSystemObject && !TypeHelper.IsImplicitlyAssignableFrom(s.Variable.Type, iEnumerableElementType))
                {
                    s.Variable.Error("cs63", new object[]
                    {
                        iEnumerableElementType.GetName(),
                        s.Variable.Type.GetName()
                    });
                    return false;
                }
                // When the element type and variable type differ, InitImplicitCastOp sets up the
                // per-element conversion.
                if (iEnumerableElementType != s.Variable.Type)
                {
                    s.InitImplicitCastOp(iEnumerableElementType, s.Variable.Type);
                }
            }
            return true;
        }
        /// <summary>
        /// Checks a for loop condition. A missing condition succeeds, which allows 'for (;;)'. A
        /// present condition must convert to bool (cs106 otherwise) and is replaced by its
        /// converted form.
        /// </summary>
        private bool Check(ForStatement s)
        {
            if (s.Expression == null)
            {
                return true;
            }
            Expression implicitCast;
            if (!TypeHelper.TryImplicitCast(s, s.Expression, s.ToType(typeof(bool)), out implicitCast))
            {
                s.Expression.Error("cs106");
                return false;
            }
            s.Expression = implicitCast;
            return true;
        }
        /// <summary>
        /// Checks an if condition. A missing condition fails without an error. Otherwise the
        /// condition must convert to bool or cs106 is reported.
        /// </summary>
        private bool Check(IfStatement s)
        {
            if (s.Expression == null)
            {
                return false;
            }
            Expression implicitCast;
            if (!TypeHelper.TryImplicitCast(s, s.Expression, s.ToType(typeof(bool)), out implicitCast))
            {
                s.Expression.Error("cs106");
                return false;
            }
            s.Expression = implicitCast;
            return true;
        }
        /// <summary>
        /// Checks a return against the enclosing MethodBase found by FindParentOfType.
        /// </summary>
        private bool Check(ReturnStatement s)
        {
            MethodBase methodBase = s.FindParentOfType<MethodBase>();
            // A void method accepts only a bare return. 'return 1;' reports cs110 on the value.
            if (methodBase.IsVoid)
            {
                if (s.Expression != null)
                {
                    s.Expression.Error("cs110");
                    return false;
                }
            }
            else
            {
                // A non-void method needs a value (cs111), and that value must convert to the
                // declared return type (cs63). The converted value is then wrapped by
                // DefensiveCopyIfNeeded.
                if (s.Expression == null)
                {
                    s.Error("cs111");
                    return false;
                }
                Expression implicitCast;
                if (!TypeHelper.TryImplicitCast(s, s.Expression, methodBase.ReturnType, out implicitCast))
                {
                    s.Expression.Error("cs63", new object[]
                    {
                        s.Expression.Type.GetName(),
                        methodBase.ReturnType.GetName()
                    });
                    return false;
                }
                s.Expression = TypeHelper.DefensiveCopyIfNeeded(implicitCast);
            }
            return true;
        }
        /// <summary>
        /// Routes a statement to its handler by runtime type, using the first match. A statement
        /// type that matches none of the tests, including the final WhileStatement test, yields
        /// true, so such statements pass here without a check.
        /// </summary>
        private bool Check(Statement s)
        {
            BreakStatement breakStatement = s as BreakStatement;
            bool result;
            if (breakStatement != null)
            {
                result = this.Check(breakStatement);
            }
            else
            {
                CaseStatement caseStatement = s as CaseStatement;
                if (caseStatement != null)
                {
                    result = this.Check(caseStatement);
                }
                else
                {
                    CatchStatement catchStatement = s as CatchStatement;
                    if (catchStatement != null)
                    {
                        result = this.Check(catchStatement);
                    }
                    else
                    {
                        ContinueStatement continueStatement = s as ContinueStatement;
                        if (continueStatement != null)
                        {
                            result = this.Check(continueStatement);
                        }
                        else
                        {
                            DeclarationStatement declarationStatement = s as DeclarationStatement;
                            if (declarationStatement != null)
                            {
                                result = this.Check(declarationStatement);
                            }
                            else
                            {
                                DoWhileStatement doWhileStatement = s as DoWhileStatement;
                                if (doWhileStatement != null)
                                {
                                    result = this.Check(doWhileStatement);
                                }
                                else
                                {
                                    ExpressionStatement expressionStatement = s as ExpressionStatement;
                                    if (expressionStatement != null)
                                    {
                                        result = this.Check(expressionStatement);
                                    }
                                    else
                                    {
                                        ForEachStatement forEachStatement = s as ForEachStatement;
                                        if (forEachStatement != null)
                                        {
                                            result = this.Check(forEachStatement);
                                        }
                                        else
                                        {
                                            ForStatement forStatement = s as ForStatement;
                                            if (forStatement != null)
                                            {
                                                result = this.Check(forStatement);
                                            }
                                            else
                                            {
                                                IfStatement ifStatement = s as IfStatement;
                                                if (ifStatement != null)
                                                {
                                                    result = this.Check(ifStatement);
                                                }
                                                else
                                                {
                                                    ReturnStatement returnStatement = s as ReturnStatement;
                                                    if (returnStatement != null)
                                                    {
                                                        result = this.Check(returnStatement);
                                                    }
                                                    else
                                                    {
                                                        ThrowStatement throwStatement = s as ThrowStatement;
                                                        if (throwStatement != null)
                                                        {
                                                            result = this.Check(throwStatement);
                                                        }
                                                        else
                                                        {
                                                            UsingStatement usingStatement = s as UsingStatement;
                                                            if (usingStatement != null)
                                                            {
                                                                result = this.Check(usingStatement);
                                                            }
                                                            else
                                                            {
                                                                WhileStatement whileStatement = s as WhileStatement;
                                                                result = (whileStatement == null || this.Check(whileStatement));
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Checks throw. A bare 'throw;' is allowed only when FindParentOfType finds a
        /// CatchStatement, and otherwise reports cs112. A thrown value must convert implicitly to
        /// System.Exception, or cs63 names its type.
        /// </summary>
        private bool Check(ThrowStatement s)
        {
            if (s.Expression == null)
            {
                if (s.FindParentOfType<CatchStatement>() == null)
                {
                    s.Error("cs112");
                    return false;
                }
            }
            else
            {
                if (!TypeHelper.IsImplicitlyAssignableFrom(s.ToType(typeof(Exception)), s.Expression))
                {
                    s.Expression.Error("cs63", new object[]
                    {
                        s.Expression.Type.GetName(),
                        "System.Exception"
                    });
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Checks a using statement, which takes either declarations or a single expression. If
        /// neither is present it fails without an error. When both are present, only the
        /// declarations are checked.
        /// </summary>
        private bool Check(UsingStatement s)
        {
            if (s.VariableDeclarators == null && s.Expression == null)
            {
                return false;
            }
            if (s.VariableDeclarators != null)
            {
                // Each declarator must be a DeclarationStatement (cs113) with an initializer
                // (cs114). Its variable type must be assignable to IDisposable (cs63). The first
                // declarator that fails ends the check.
                foreach (Statement statement in s.VariableDeclarators.Statements)
                {
                    DeclarationStatement declarationStatement = statement as DeclarationStatement;
                    if (declarationStatement == null)
                    {
                        statement.Error("cs113");
                        return false;
                    }
                    if (declarationStatement.Expression == null)
                    {
                        declarationStatement.Error("cs114");
                        return false;
                    }
                    TypeInfo type = declarationStatement.Variable.Type;
                    if (!s.ToType(typeof(IDisposable)).IsAssignableFrom(type))
                    {
                        declarationStatement.Error("cs63", new object[]
                        {
                            type.GetName(),
                            "System.IDisposable"
                        });
                        return false;
                    }
                }
            }
            else if (s.Expression != null)
            {
                // In the expression form, 'using (expr)', the expression's type must be assignable
                // to IDisposable, or cs63 names it.
                TypeInfo type = s.Expression.Type;
                if (!s.ToType(typeof(IDisposable)).IsAssignableFrom(type))
                {
                    s.Expression.Error("cs63", new object[]
                    {
                        type.GetName(),
                        "System.IDisposable"
                    });
                    return false;
                }
            }
            return true;
        }
        private bool Check(WhileStatement s)
        {
            if (s.Expression == null)
            {
                return false;
            }
            Expression implicitCast;
            if (!TypeHelper.TryImplicitCast(s, s.Expression, s.ToType(typeof(bool)), out implicitCast))
            {
                s.Expression.Error("cs106");
                return false;
            }
            s.Expression = implicitCast;
            return true;
        }
        /// <summary>
        /// Records an error at the node's error position and width within its compilation unit. The
        /// code and format arguments are passed through unchanged to the shared Diagnostic error
        /// list.
        /// </summary>
        private void Error(NodeInfo root, string code, params object[] args)
        {
            base.Diagnostic.Errors.Add(root.CompilationUnit, root.ErrorPos, root.ErrorWidth, code, args);
        }
        /// <summary>
        /// Runs one pass over a node. Usings, top-level statements and namespaces are visited in
        /// every pass. Using resolution happens only in the ResolveUsings pass. Type declarations
        /// are parsed only in passes ordered after ResolveUsings, so the CreateNamespaces pass
        /// never parses them.
        /// </summary>
        private void WalkTree(NodeInfo root, RuntimeObject parent, CSharpInterpreter.Pass pass)
        {
            this.ApplyUsings(root, parent, pass);
            this.ParseTopLevelStatements(root, parent, pass);
            this.ParseNamespaces(root, parent, pass);
            if (pass == CSharpInterpreter.Pass.ResolveUsings)
            {
                this.ResolveUsings(root, parent, pass);
            }
            else if (pass > CSharpInterpreter.Pass.ResolveUsings)
            {
                this.ParseTypeDeclaration(root, parent, pass);
            }
        }
        /// <summary>
        /// Applies one pass to every compilation unit in array order. Each unit's AST root is
        /// wrapped in a NodeInfo with 0 as the third argument, and the type system serves as the
        /// parent.
        /// </summary>
        private void WalkTree(CompilationUnit[] compilationUnits, TypeSystem typeSystem, CSharpInterpreter.Pass pass)
        {
            foreach (CompilationUnit compilationUnit in compilationUnits)
            {
                NodeInfo root = new NodeInfo(compilationUnit, compilationUnit.AstRoot, 0);
                this.WalkTree(root, typeSystem, pass);
            }
        }
        /// <summary>
        /// Runs the type-level Check on every type in the type system after all walking passes have
        /// finished.
        /// </summary>
        private void FinalizeClasses(TypeSystem typeSystem)
        {
            foreach (TypeInfo member in typeSystem.Types)
            {
                this.Check(member);
            }
        }
        /// <summary>
        /// The cache is rebuilt from the units before any pass runs. Each pass finishes over every
        /// unit before the next pass starts. This means declarations made in one pass are visible
        /// to the next regardless of which file holds them; for example, namespaces from all files
        /// exist before any using is resolved. Reordering these calls changes what each pass can
        /// find.
        /// </summary>
        public override void Parse(CompilationUnit[] units, TypeSystem typeSystem)
        {
            _cache = new Cache(units);

            WalkTree(units, typeSystem, Pass.CreateNamespaces);
            WalkTree(units, typeSystem, Pass.ResolveUsings);
            WalkTree(units, typeSystem, Pass.CreateTypeDefinitions);
            WalkTree(units, typeSystem, Pass.CreateConstantDefinitions);
            WalkTree(units, typeSystem, Pass.CreateConstantInitializers);
            WalkTree(units, typeSystem, Pass.ResolveConstants);
            WalkTree(units, typeSystem, Pass.CreateDelegates);
            WalkTree(units, typeSystem, Pass.CreateMemberDefinitions);
            WalkTree(units, typeSystem, Pass.CreateMemberInitializers);
            this.FinalizeClasses(typeSystem);
        }
        public CSharpInterpreter(LanguageProviderBase languageProvider) : base(languageProvider)
        {
        }

        /// <summary>
        /// Builds an argument node. Child nodes are scanned in order, and the first embedded
        /// variable declaration or expression that parses to a non-null result is taken. It is
        /// wrapped with the parameter modifier read from the text of the "modifier" child. If no
        /// child qualifies, the method returns null.
        /// </summary>
        private Expression ParseArgument(NodeInfo root, RuntimeObject parent)
        {
            foreach (NodeInfo nodeInfo in root.GetNodes(null))
            {
                Expression expression = null;
                if (nodeInfo.Name == "embedded_variable_declaration")
                {
                    expression = this.ParseEmbeddedVariableDeclaration(nodeInfo, parent);
                }
                else if (nodeInfo.Name == "expression")
                {
                    expression = this.ParseExpression(nodeInfo, parent);
                }
                if (expression != null)
                {
                    return new ArgumentExpression(expression, this.GetParameterModifier(root.GetNode("modifier").Text));
                }
            }
            return null;
        }
    }
}

/*
 * Evaluates a binary operator node of the script tree by choosing, once, a worker object that
 * computes it for the operand types. Init tries the workers in a fixed order: first a placeholder
 * for Bad types, then built-in arithmetic on primitive type codes, then enum arithmetic, then
 * user-defined operator methods, then built-in arithmetic on the declared types, and last built-in
 * arithmetic after implicitly casting an Object-typed side. The chosen worker may swap Left or
 * Right for cast or variable expressions of its own. GetValue and Type then pass through to that
 * worker.
 */
using System;
using FastScript.Runtime.Expressions;
using FastScript.Runtime.Types;
using FastScript.Runtime.Utils;

namespace FastScript.Runtime.Operations
{
    public class BinaryOperation : BinaryOperationBase
    {
        /// <summary>
        /// Set by Init and null until then, so Type is null before initialization.
        /// </summary>
        private OpWorker _worker;

        public BinaryOp Op { get; }

        public bool IsFinal { get; private set; }

        public override TypeInfo Type => _worker?.Type;

        public override object GetValue(DataContext context)
        {
            // Lazy initialization: a tree that was never explicitly initialized is resolved
            // recursively on its first evaluation.
            if (_worker == null)
                Init(true);
            return _worker.GetValue(context);
        }

        /// <summary>
        /// Picks the worker and reports whether the operator applies to the operand types. With
        /// recursive set, nested BinaryOperation operands are resolved first, so their Type is
        /// known when this node inspects it.
        /// </summary>
        public bool Init(bool recursive = false)
        {
            if (IsFinal)
                return true;

            // Set before any work is done, so a second call returns true at once and does not
            // rerun the selection, whatever the first call returned.
            IsFinal = true;

            if (recursive)
            {
                if (Left is BinaryOperation left)
                    left.Init(recursive);
                if (Right is BinaryOperation right)
                    right.Init(recursive);
            }

            // A Bad operand type yields a worker that is typed Bad, evaluates to null and counts
            // as applicable.
            if (ReferenceEquals(Left.Type, TypeInfo.Bad) || ReferenceEquals(Right.Type, TypeInfo.Bad))
            {
                _worker = new BadWorker(this, Op, Left, Right);
                return true;
            }

            var builtInWorker = new SimpleBuiltInOpWorker(this, Op, Left, Right);
            // Once both type codes are primitive, this worker is kept even when the operator does
            // not apply to them. Init returns its IsApplicable and tries no later worker.
            if (builtInWorker.CanBeUsed)
            {
                _worker = builtInWorker;
                return _worker.IsApplicable;
            }

            var enumWorker = new EnumOpWorker(this, Op, Left, Right);
            // Unlike the built-in case above, an enum worker that cannot compute a result type is
            // discarded and selection continues.
            if (enumWorker.CanBeUsed && enumWorker.IsApplicable)
            {
                _worker = enumWorker;
                return _worker.IsApplicable;
            }

            // Each later worker replaces _worker in turn. When none applies, the last one, the
            // Object-cast worker, stays and its IsApplicable is returned.
            _worker = new OverloadOpWorker(this, Op, Left, Right);
            if (_worker.IsApplicable)
            {
                return true;
            }

            _worker = new BuiltInOpWorker(this, Op, Left, Right);
            if (_worker.IsApplicable)
            {
                return true;
            }

            _worker = new BuiltInWithCastOpWorker(this, Op, Left, Right);
            return _worker.IsApplicable;
        }

        /// <summary>
        /// Initializes an instance of the <see cref="BinaryOperation" /> class.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        /// <param name="op">
        /// The operation.
        /// </param>
        public BinaryOperation(RuntimeObject parent, BinaryOp op)
            : base(parent)
        {
            Op = op;
        }

        /// <summary>
        /// Placeholder used when an operand type is Bad.
        /// </summary>
        private class BadWorker : OpWorker
        {
            public override bool IsApplicable => true;
            public override TypeInfo Type => TypeInfo.Bad;

            public override object GetValue(DataContext context) => null;

            public BadWorker(RuntimeObject parent, BinaryOp op, Expression left, Expression right)
                : base(parent, op, left, right)
            {
            }
        }

        /// <summary>
        /// Computes the operator with OpHelper on the operands' type codes. The result type comes
        /// from OpHelper.OpResult and is derived again on each Type access; a null result type
        /// makes the worker inapplicable.
        /// </summary>
        private class BuiltInOpWorker : OpWorker
        {
            private readonly bool _isNullable;

            public override bool IsApplicable => !ReferenceEquals(Type, null);

            public override TypeInfo Type => Parent.ToType(OpHelper.OpResult(Op, LeftTypeCode, RightTypeCode, _isNullable));

            public override object GetValue(DataContext context)
            {
                var left = Left.GetValue(context);
                // Short-circuit: a false left for && or a true left for || decides the result
                // without evaluating Right, so side effects in Right do not run.
                if (Op == BinaryOp.LogicalAnd && left is bool f && f == false)
                    return false;
                if (Op == BinaryOp.LogicalOr && left is bool t && t)
                    return true;

                var right = Right.GetValue(context);
                // When an operand type is nullable, a null value on either side goes to
                // NullableOpWithNull instead of the typed operation.
                return _isNullable && (ReferenceEquals(left, null) || ReferenceEquals(right, null))
                    ? OpHelper.NullableOpWithNull(Op, left, right)
                    : OpHelper.Op(Op, LeftTypeCode, RightTypeCode, left, right);
            }

            public BuiltInOpWorker(RuntimeObject parent, BinaryOp op, Expression left, Expression right)
                : base(parent, op, left, right)
            {
                // Nullability is taken from the operand expressions as passed in, before any
                // substitution below.
                _isNullable = Left.Type.IsNullable || Right.Type.IsNullable;
                // a non-negative int constant converts to uint/ulong: u - 1 is a uint, ul * 3 a ulong
                if (op != BinaryOp.Shl && op != BinaryOp.Shr && (LeftTypeCode == TypeCode.UInt32 || LeftTypeCode == TypeCode.UInt64) && right.IsConstantIntFitsIn(LeftTypeCode) && (int)right.GetValue(null) >= 0)
                    RightTypeCode = LeftTypeCode;
                else if ((RightTypeCode == TypeCode.UInt32 || RightTypeCode == TypeCode.UInt64) && left.IsConstantIntFitsIn(RightTypeCode) && (int)left.GetValue(null) >= 0)
                    LeftTypeCode = RightTypeCode;

                // Variable reads are unwrapped so the Variable itself is evaluated directly. The
                // type codes above were already taken from the access expressions.
                if (left is VariableAccessExpression l)
                    Left = l.Variable;
                if (right is VariableAccessExpression r)
                    Right = r.Variable;
            }
        }

        /// <summary>
        /// Last resort when exactly one side has type code Object: that side is implicitly cast to
        /// the other side's type, and the built-in computation is reused.
        /// </summary>
        private class BuiltInWithCastOpWorker : BuiltInOpWorker
        {
            public override bool IsApplicable { get; }

            private bool TryImplicitCastWithBuiltinTypes()
            {
                // Example: an Object-typed left with an int right is cast to int and LeftTypeCode
                // is recomputed. When both sides or neither side is Object, no cast is tried and
                // the worker is inapplicable.
                if (LeftTypeCode == TypeCode.Object && RightTypeCode != TypeCode.Object)
                {
                    if (!TypeHelper.TryImplicitCast(Parent, Left, Right.Type, out var leftCast))
                        return false;

                    Left = leftCast;
                    LeftTypeCode = Left.Type.NullableTypeCode;
                    return true;
                }
                else if (RightTypeCode == TypeCode.Object && LeftTypeCode != TypeCode.Object)
                {
                    if (!TypeHelper.TryImplicitCast(Parent, Right, Left.Type, out var rightCast))
                        return false;

                    Right = rightCast;
                    RightTypeCode = Right.Type.NullableTypeCode;
                    return true;
                }

                return false;
            }

            public BuiltInWithCastOpWorker(RuntimeObject parent, BinaryOp op, Expression left, Expression right)
                : base(parent, op, left, right)
            {
                // The base constructor, with its unsigned-constant and variable adjustments, has
                // already run. base.IsApplicable is read after the cast, so the result type uses
                // the updated type codes.
                IsApplicable = TryImplicitCastWithBuiltinTypes() && base.IsApplicable;
            }
        }

        /// <summary>
        /// Handles operators where at least one side is an enum. It computes on the underlying
        /// values and converts the result back when the operator's result type is an enum.
        /// </summary>
        private class EnumOpWorker : OpWorker
        {
            public bool CanBeUsed => Left.Type is EnumInfo || Right.Type is EnumInfo;

            public override bool IsApplicable => !ReferenceEquals(Type, null);

            public override TypeInfo Type => EnumOpHelper.OpResult(Op, Left, Right);

            public override object GetValue(DataContext context)
            {
                // Arithmetic runs on the underlying numeric type codes set up in PrepareOperands.
                var result = OpHelper.Op(Op, LeftTypeCode, RightTypeCode, Left.GetValue(context), Right.GetValue(context));
                // Reflection enums get a real enum value from ToEnumValue. Other enum types have
                // the raw result cast to their type code. Non-enum results, such as comparisons,
                // are returned as they are.
                if (Type is ReflectionEnumInfo)
                    return EnumOpHelper.ToEnumValue(Type, result);
                return Type is EnumInfo enumType ? OpHelper.ExplicitCast(enumType.NullableTypeCodeOrEnum, LeftTypeCode, result) : result;
            }

            private void PrepareOperands()
            {
                var leftEnum = Left.Type as EnumInfo;
                var rightEnum = Right.Type as EnumInfo;
                LeftTypeCode = Left.Type.NullableTypeCodeOrEnum;
                RightTypeCode = Right.Type.NullableTypeCodeOrEnum;

                // A non-enum operand paired with an enum is cast to the enum's underlying type, so
                // both sides share one numeric type code.
                if (leftEnum != null && rightEnum == null)
                {
                    ImplicitCast(leftEnum.EnumUnderlyingType, ref Right);
                    RightTypeCode = Right.Type.TypeCode;
                }

                if (rightEnum != null && leftEnum == null)
                {
                    ImplicitCast(rightEnum.EnumUnderlyingType, ref Left);
                    LeftTypeCode = Left.Type.TypeCode;
                }
            }

            public EnumOpWorker(RuntimeObject parent, BinaryOp op, Expression left, Expression right)
                : base(parent, op, left, right)
            {
                // Operands are rewritten only when the worker will be used; an unusable worker
                // keeps the original expressions.
                if (CanBeUsed && IsApplicable)
                {
                    PrepareOperands();
                }
            }

            /// <summary>
            /// Wraps operand in an ImplicitCastOperation unless its type is already exactly the
            /// target type. The wrapper is parented to the expression it wraps.
            /// </summary>
            internal static void ImplicitCast(TypeInfo targetType, ref Expression operand)
            {
                if (!ReferenceEquals(operand.Type, targetType))
                {
                    operand = new ImplicitCastOperation(operand, targetType)
                    {
                        Operand = operand
                    };
                }
            }
        }

        /// <summary>
        /// State shared by every worker: the operands it evaluates, which a worker may replace with
        /// cast or variable expressions, and the type codes it computes with, which start as the
        /// operands' nullable type codes.
        /// </summary>
        private abstract class OpWorker
        {
            protected readonly RuntimeObject Parent;
            protected readonly BinaryOp Op;
            protected Expression Left;
            protected Expression Right;
            protected TypeCode LeftTypeCode;
            protected TypeCode RightTypeCode;

            public abstract bool IsApplicable { get; }

            public abstract TypeInfo Type { get; }

            public abstract object GetValue(DataContext context);

            public OpWorker(RuntimeObject parent, BinaryOp op, Expression left, Expression right)
            {
                Parent = parent;
                Op = op;
                Left = left;
                Right = right;
                LeftTypeCode = left.Type.NullableTypeCode;
                RightTypeCode = right.Type.NullableTypeCode;
            }
        }

        /// <summary>
        /// Uses a user-defined operator method found by OpBinder, casting operands to its parameter
        /// types when they differ.
        /// </summary>
        private class OverloadOpWorker : OpWorker
        {
            private MethodInfo _opMethod;

            public override bool IsApplicable { get; }

            public override TypeInfo Type => _opMethod?.ReturnType;

            public override object GetValue(DataContext context)
            {
                // Invoked with a null target, as for a static operator, passing the two operand
                // values.
                return _opMethod.Invoke(null, new[] { Left.GetValue(context), Right.GetValue(context) });
            }

            private bool InitOpMethod()
            {
                // For BinaryOp values from BitwiseAnd through BitXor, an enum paired with a
                // non-enum operand is accepted only when that operand is the constant zero. Every
                // other operator passes this check.
                bool CheckEnumOpWithConstantZero(Expression other)
                {
                    return Op < BinaryOp.BitwiseAnd
                        || Op > BinaryOp.BitXor
                        || other.IsConstantZero();
                }

                try
                {
                    // Binding failures thrown as argument, missing-member or ambiguous-match
                    // exceptions make the worker inapplicable instead of propagating.
                    _opMethod = OpBinder.GetMethodForOperation(Left.Type, Right.Type, Op);
                }
                catch (ArgumentException)
                {
                    return false;
                }
                catch (MissingMemberException)
                {
                    return false;
                }
                catch (System.Reflection.AmbiguousMatchException)
                {
                    return false;
                }

                if (_opMethod != null)
                {
                    var leftType = _opMethod.Parameters[0].Type;
                    var rightType = _opMethod.Parameters[1].Type;
                    // An operand that differs from the parameter type and has no implicit cast to
                    // it rejects the overload.
                    if (!ReferenceEquals(Left.Type, leftType))
                    {
                        if (!TypeHelper.TryImplicitCast(Parent, Left, leftType, out var leftCast))
                            return false;

                        Left = leftCast;
                    }

                    if (!ReferenceEquals(Right.Type, rightType))
                    {
                        if (!TypeHelper.TryImplicitCast(Parent, Right, rightType, out var rightCast))
                            return false;

                        Right = rightCast;
                    }

                    if (Left.Type is EnumInfo
                        && !(Right.Type is EnumInfo)
                        && !CheckEnumOpWithConstantZero(Right))
                    {
                        return false;
                    }

                    if (Right.Type is EnumInfo
                        && !(Left.Type is EnumInfo)
                        && !CheckEnumOpWithConstantZero(Left))
                    {
                        return false;
                    }
                }

                // Null when OpBinder found no method, which gives false.
                return _opMethod != null;
            }

            public OverloadOpWorker(RuntimeObject parent, BinaryOp op, Expression left, Expression right)
                : base(parent, op, left, right)
            {
                IsApplicable = InitOpMethod();
            }
        }

        private class SimpleBuiltInOpWorker : BuiltInOpWorker
        {
            /// <summary>
            /// Both type codes must be Boolean or higher in the TypeCode enumeration, which leaves
            /// out Empty, Object and DBNull.
            /// </summary>
            public bool CanBeUsed => LeftTypeCode >= TypeCode.Boolean && RightTypeCode >= TypeCode.Boolean;

            public SimpleBuiltInOpWorker(RuntimeObject parent, BinaryOp op, Expression left, Expression right)
                : base(parent, op, left, right)
            {
            }
        }
    }
}

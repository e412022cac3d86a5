/*
 * Evaluates a unary operator through one worker chosen in Init. The worker handles a bad operand
 * type, a built-in operator on a type code, an enum operator, or a user-defined operator method,
 * and a general built-in worker is the last fallback. Each worker captures the operand and its
 * type code at construction and supplies both the result type and the evaluation. Type is null
 * until Init runs; GetValue runs Init itself if it has not been called.
 */
#region Using Directives

using System;

using FastScript.Runtime.Types;
using FastScript.Runtime.Utils;

#endregion

namespace FastScript.Runtime.Operations
{
    public class UnaryOperation: UnaryOperationBase
    {
        private abstract class OpWorker
        {
            protected readonly RuntimeObject Parent;
            protected readonly UnaryOp Op;
            /// <summary>
            /// Not readonly because a worker may replace it with a cast version; the outer Operand
            /// stays unchanged.
            /// </summary>
            protected Expression Operand;
            /// <summary>
            /// Captured from the operand's NullableTypeCode; EnumOpWorker may overwrite it.
            /// </summary>
            protected TypeCode TypeCode;

            public abstract bool IsApplicable { get; }
            public abstract TypeInfo Type { get; }
            public abstract object GetValue(DataContext context);

            public OpWorker(RuntimeObject parent, UnaryOp op, Expression operand)
            {
                Parent = parent;
                Op = op;
                Operand = operand;
                TypeCode = operand.Type.NullableTypeCode;
            }
        }

        private class OverloadOpWorker: OpWorker
        {
            /// <summary>
            /// Null when no operator method is found, which also makes Type null.
            /// </summary>
            private MethodInfo _opMethod;

            public override bool IsApplicable { get; }

            public override TypeInfo Type
            {
                get
                {
                    return _opMethod?.ReturnType;
                }
            }

            public override object GetValue(DataContext context)
            {
                // Invoked with a null target and the evaluated operand as its only argument.
                return _opMethod.Invoke(null, new object[] { Operand.GetValue(context) });
            }

            private bool TryOverloadedOperator()
            {
                // Find a suitable UserDefined operator
                try
                {
                    _opMethod = OpBinder.GetMethodForOperation(Operand.Type, Op);
                }
                #pragma warning disable RECS0022
                catch (ArgumentException)
                {
                    // This is totally normal situation, not an error, thus catching
                    return false;
                }
                catch (MissingMemberException)
                {
                    // This could be a normal situtation as well, catching
                    return false;
                }
                catch (System.Reflection.AmbiguousMatchException)
                {
                    // Neither this is abnormal, catching
                    return false;
                }
                #pragma warning restore RECS0022

                if (_opMethod != null)
                {
                    // Make sure that all operands have the correct type, try type conversions when needed
                    TypeInfo paramType = _opMethod.Parameters[0].Type;
                    if (Operand.Type != paramType)
                    {
                        Expression adjustedOperand;
                        // An operand whose type differs from the operator's parameter is wrapped
                        // in an implicit cast; if no cast exists, this worker is not applicable.
                        if (TypeHelper.TryImplicitCast(Parent, Operand, paramType, out adjustedOperand) == false)
                        {
                            return false;
                        }

                        Operand = adjustedOperand;
                    }
                }

                return _opMethod != null;
            }

            public OverloadOpWorker(RuntimeObject parent, UnaryOp op, Expression operand) : base(parent, op, operand)
            {
                // Applicability is settled once, here, so the lookup and any cast happen at
                // construction.
                IsApplicable = TryOverloadedOperator();
            }
        }

        private class BuiltInOpWorker: OpWorker
        {
            public override bool IsApplicable
            {
                get
                {
                    return Type != null;
                }
            }

            public override TypeInfo Type
            {
                get
                {
                    var type = OpHelper.OpResult(Op, TypeCode);
                    // The result type comes from OpHelper.OpResult for the type code and is lifted
                    // to Nullable<T> when the operand is nullable; if OpResult gives int for an
                    // int operand, an int? operand yields int?.
                    return RuntimeMixins.ToType(Parent, type != null && Operand.Type.IsNullable ? typeof(Nullable<>).MakeGenericType(type) : type);
                }
            }

            public override object GetValue(DataContext context)
            {
                object operand = Operand.GetValue(context);
                // A null operand, which only a nullable type can produce, yields null without
                // applying the operator.
                return (operand == null) ? null : OpHelper.Op(Op, TypeCode, operand);
            }

            public BuiltInOpWorker(RuntimeObject parent, UnaryOp op, Expression operand) : base(parent, op, operand)
            {
            }
        }

        private class SimpleBuiltInOpWorker: BuiltInOpWorker
        {
            public bool CanBeUsed
            {
                get
                {
                    // TypeCode values from Boolean upward cover the primitive types, Decimal,
                    // DateTime and String; Empty, Object and DBNull are left to the other workers.
                    return TypeCode >= TypeCode.Boolean;
                }
            }

            public SimpleBuiltInOpWorker(RuntimeObject parent, UnaryOp op, Expression operand)
              : base(parent, op, operand)
            {
            }
        }

        private class BadWorker: OpWorker
        {
            public override bool IsApplicable
            {
                get
                {
                    // Always applicable and typed Bad, so a bad operand yields a bad result
                    // instead of a further failure.
                    return true;
                }
            }

            public override TypeInfo Type
                => TypeInfo.Bad;

            public override object GetValue(DataContext context)
            {
                return null;
            }

            public BadWorker(RuntimeObject parent, UnaryOp op, Expression operand) : base(parent, op, operand)
            {
            }
        }

        private class EnumOpWorker: OpWorker
        {
            public bool CanBeUsed
            {
                get
                {
                    return Operand.Type is EnumInfo;
                }
            }

            public override bool IsApplicable
            {
                get
                {
                    return Type != null;
                }
            }
            
            public override TypeInfo Type
                => EnumOpHelper.OpResult(Op, Operand);

            public override object GetValue(DataContext context)
            {
                // The operator runs on the stored type code, its result is cast back to that same
                // code, and ToEnumValue turns it into a value of the operand's enum type.
                var result = OpHelper.ExplicitCast(TypeCode, TypeCode, OpHelper.Op(Op, TypeCode, Operand.GetValue(context)));
                return EnumOpHelper.ToEnumValue(Operand.Type, result);
            }

            private void PrepareOperand()
            {
                // Switches TypeCode to NullableTypeCodeOrEnum so that the operation runs on the
                // code this property gives for the enum.
                TypeCode = Operand.Type.NullableTypeCodeOrEnum;
            }

            public EnumOpWorker(RuntimeObject parent, UnaryOp op, Expression operand) : base(parent, op, operand)
            {
                // IsApplicable evaluates EnumOpHelper.OpResult, so the type code changes only for
                // an enum operand whose operator is supported.
                if (CanBeUsed && IsApplicable)
                {
                    PrepareOperand();
                }
            }
        }

        /// <summary>
        /// Null until Init runs.
        /// </summary>
        private OpWorker _worker;

        public UnaryOp Op
        {
            get;
        }

        public override TypeInfo Type
        {
            get
            {
                return _worker?.Type;
            }
        }

        #region Interface IEvaluate implementation

        public override object GetValue(DataContext context)
        {
            if (_worker == null)
            {
                // Picks a worker on the first evaluation when Init was not called beforehand.
                Init();
            }

            return _worker.GetValue(context);
        }

        #endregion

        public bool Init()
        {
            if (Operand.Type == TypeInfo.Bad)
            {
                _worker = new BadWorker(this, Op, Operand);
                return true;
            }

            var simpleWorker = new SimpleBuiltInOpWorker(this, Op, Operand);
            // An operand with a usable type code takes the simple built-in path even if a
            // user-defined operator exists for its type.
            if (simpleWorker.CanBeUsed)
            {
                _worker = simpleWorker;
            }
            else
            {
                var enumWorker = new EnumOpWorker(this, Op, Operand);
                if (enumWorker.CanBeUsed)
                {
                    _worker = enumWorker;
                }
                else
                {
                    // The overload worker is tried only for types that are neither simple nor
                    // enum, and the general built-in worker is the fallback when no operator
                    // method fits.
                    _worker = new OverloadOpWorker(this, Op, Operand);
                    if (_worker.IsApplicable == false)
                    {
                        _worker = new BuiltInOpWorker(this, Op, Operand);
                    }
                }
            }

            return _worker.IsApplicable;
        }

        public UnaryOperation(RuntimeObject parent, UnaryOp op) : base(parent)
        {
            Op = op;
        }
    }
}

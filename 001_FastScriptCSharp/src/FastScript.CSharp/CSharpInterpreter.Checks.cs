/*
 * Semantic checks run by the C# interpreter on built expressions, members and types. Each check
 * reports an error code on the failing node and returns false. Check(Expr) and Check(MemberInfo)
 * route to the overloads by runtime type. Several checks also rewrite what they check: index and
 * argument arrays are replaced by implicitly cast versions, default values and params arrays are
 * filled in, and field initializers are swapped for cast expressions. The declaration helpers look
 * up same-named items in the parent scope through FindItem/FindItems. The type check builds member
 * tables before it queries the override and interface tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FastScript.Interpreter;
using FastScript.Runtime;
using FastScript.Runtime.Expressions;
using FastScript.Runtime.Operations;
using FastScript.Runtime.Types;
using FastScript.Runtime.Utils;
using Ast = FastScript.Ast;
using Expr = FastScript.Runtime.Expression;
using ExprStmt = FastScript.Runtime.Statements.ExpressionStatement;

namespace FastScript.CSharp;
public partial class CSharpInterpreter : InterpreterBase
{
    private Cache _cache;
    private ScriptMethodInfo _topLevelClassMainMethod;

    /// <summary>
    /// Each index is implicitly cast to int, and the cast expression replaces the original in
    /// e.Arguments so evaluation sees the conversion. The first index that fails stops the check. A
    /// null Arguments counts as zero indexes and passes.
    /// </summary>
    private bool Check(ArrayAccessExpression e)
    {
        int argLength = e.Arguments?.Length ?? 0;
        for (int i = 0; i < argLength; i++)
        {
            if (!TypeHelper.TryImplicitCast(e, e.Arguments[i], e.ToType(typeof(int)), out e.Arguments[i]))
            {
                e.Arguments[i].Error("cs63", e.Arguments[i].Type.GetName(), "int");
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Steps run in order: reject several sizes combined with an initializer list, cast the sizes
    /// to int, then, for one size with initializers, require a constant size equal to the
    /// initializer count, and last cast each initializer to the element type. Example: new int[3] {
    /// 1, 2 } has one size and two values, and the constant 3 differs from 2, so cs100 is reported.
    /// </summary>
    private bool Check(ArrayCreationExpression e)
    {
        int argLength = e.Arguments?.Length ?? 0;
        int valLength = e.Initializers?.Length ?? 0;

        if (argLength > 1 && valLength > 0)
        {
            e.Error("cs99");
            return false;
        }

        if (argLength > 0)
        {
            for (int i = 0; i < argLength; i++)
            {
                if (!TypeHelper.TryImplicitCast(e, e.Arguments[i], e.ToType(typeof(int)), out e.Arguments[i]))
                {
                    e.Arguments[i].Error("cs63", e.Arguments[i].Type.GetName(), "int");
                    return false;
                }
            }
        }

        if (argLength == 1 && valLength > 0)
        {
            // The size was already cast to int above, but its constant value is still read through
            // Convert.ChangeType, so any boxed numeric constant becomes an Int32 before it is
            // compared.
            Expression lengthExpr = e.Arguments[0];
            if (!lengthExpr.IsConstant)
            {
                lengthExpr.Error("cs62");
                return false;
            }

            int length = (int)Convert.ChangeType(lengthExpr.GetValue(null), TypeCode.Int32);
            if (length != valLength)
            {
                e.Error("cs100");
                return false;
            }
        }

        if (valLength > 0)
        {
            // Each initializer is replaced by its cast to the array's element type, so the stored
            // values match that type.
            TypeInfo elementType = e.Type.GetElementType();
            for (int j = 0; j < valLength; j++)
            {
                if (!TypeHelper.TryImplicitCast(e, e.Initializers[j], elementType, out e.Initializers[j]))
                {
                    e.Initializers[j].Error("cs63", e.Initializers[j].Type.GetName(), elementType.GetName());
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Only these five expression kinds have checks; any other expression passes.
    /// </summary>
    private bool Check(Expr e)
    {
        if (e is ArrayCreationExpression ace)
        {
            return Check(ace);
        }

        if (e is ArrayAccessExpression aae)
        {
            return Check(aae);
        }

        if (e is ParameterizedMemberAccessExpression pmae)
        {
            return Check(pmae);
        }

        if (e is UnaryOperationBase uoe)
        {
            return Check(uoe);
        }

        if (e is BinaryOperationBase boe)
        {
            return Check(boe);
        }

        return true;
    }

    /// <summary>
    /// An event used as a value, such as an event passed as a call argument, is rejected and
    /// reported with the event name.
    /// </summary>
    private bool CheckEventAccess(Expr e)
    {
        if (e is EventAccessExpression eae)
        {
            eae.Error("cs146", eae.Event.Name);
            return false;
        }
        return true;
    }

    #region ParamArray

    /// <summary>
    /// Builds the value of a params parameter from the trailing arguments. A single constant null
    /// argument is returned as it is, so null is passed as the array itself rather than wrapped in
    /// a one-element array. Otherwise each argument is cast to the element type inside a
    /// ParamArrayExpression; no arguments give an empty expression array.
    /// </summary>
    private Expr MakeParamArray(ParameterizedMemberAccessExpression e, Expr[] arguments, TypeInfo paramType)
    {
        int argLength = arguments.Length;
        TypeInfo elementType = paramType.GetElementType();

        if (argLength == 1 && arguments[0].IsConstant && arguments[0].GetValue(null) == null)
        {
            return arguments[0];
        }

        ParamArrayExpression expr = new(e, paramType)
        {
            Expressions = new Expr[argLength]
        };

        for (int i = 0; i < argLength; i++)
        {
            TypeHelper.TryImplicitCast(e, arguments[i], elementType, out expr.Expressions[i]);
        }

        return expr;
    }

    /// <summary>
    /// Binds call arguments to parameters and builds a new argument array with one entry per
    /// parameter. Missing arguments come from default values, trailing arguments are gathered into
    /// a params array, ref/out modifiers are matched and implicit casts are inserted. Too many
    /// arguments, or a missing argument without a default, stop at once; modifier, readonly, event
    /// and cast errors only clear result, so every such error in the call is reported.
    /// </summary>
    private bool Check(ParameterizedMemberAccessExpression e)
    {
        int paramCount = e.Parameters?.Length ?? 0;
        int argCount = e.Arguments?.Length ?? 0;
        // Only the last parameter can be a params array.
        bool hasParamArray = paramCount > 0 && e.Parameters[paramCount - 1].IsParamArray;

        if (argCount > paramCount && !hasParamArray)
        {
            e.Error("cs101");
            return false;
        }

        Expr[] arguments = new Expr[paramCount];
        var result = true;
        for (int i = 0; i < paramCount; i++)
        {
            var paramInfo = e.Parameters[i];
            Expr arg = null;

            if (paramInfo.IsParamArray)
            {
                // An argument that is already an array at the params position is passed directly.
                // Example: f(params int[] a) called as f(arr) passes arr unchanged.
                if (i < argCount && e.Arguments[i].Type.IsArray)
                {
                    arg = e.Arguments[i];
                }
                else
                {
                    // Math.Max keeps the count non-negative when there are fewer arguments than
                    // the params position. Example: two parameters and one argument give 1 - 1 =
                    // 0, so an empty array is built.
                    Expr[] tempArgs = new Expr[Math.Max(argCount - i, 0)];
                    for (int j = 0; j < tempArgs.Length; j++)
                    {
                        tempArgs[j] = e.Arguments[i + j];
                    }
                    arg = MakeParamArray(e, tempArgs, paramInfo.Type);
                }
            }
            else if (i < argCount)
            {
                arg = e.Arguments[i];
            }
            else if (paramInfo.HasDefaultValue)
            {
                // The default value is wrapped as a literal of the parameter type so it goes
                // through the same cast and copy steps as a written argument.
                arg = new LiteralExpression(e, paramInfo.Type, paramInfo.DefaultValue);
            }
            else
            {
                e.Error("cs102");
                return false;
            }

            if (arg is ArgumentExpression argExpr)
            {
                // Relies on ParameterModifier ordering: modifiers above In require the argument to
                // carry the same modifier. Example: an out parameter given a plain argument
                // reports cs124 with the 1-based position.
                if (paramInfo.Modifier > ParameterModifier.In && argExpr.Modifier != paramInfo.Modifier)
                {
                    arg.Error("cs124", i + 1, paramInfo.Modifier.ToString().ToLower());
                    result = false;
                }
                else if (paramInfo.Modifier <= ParameterModifier.In && argExpr.Modifier > ParameterModifier.In)
                {
                    arg.Error("cs125", i + 1, argExpr.Modifier.ToString().ToLower());
                    result = false;
                }

                // An inline declared variable still has the Unknown type here and takes the
                // parameter's type, so later uses of it are typed.
                if (argExpr.Expression is VarVariable varVar && varVar.Type == TypeInfo.Unknown)
                {
                    varVar.SetType(paramInfo.Type);
                }

                if ((argExpr.Modifier == ParameterModifier.Ref || argExpr.Modifier == ParameterModifier.Out))
                {
                    // A readonly target cannot be passed with ref or out.
                    if (argExpr.IsReadonly(e))
                    {
                        arg.Error("cs131");
                        result = false;
                    }
                }

                if (!CheckEventAccess(argExpr.Expression))
                {
                    result = false;
                }
            }

            // The error names the argument's type after the cast attempt and the parameter's type;
            // the loop continues with the next parameter.
            if (!TypeHelper.TryImplicitCast(e, arg, paramInfo.Type, out arg))
            {
                e.Error("cs63", arg.Type.GetName(), paramInfo.Type.GetName());
                result = false;
            }

            // Only by-value and in arguments go through DefensiveCopyIfNeeded; ref and out
            // arguments keep the original expression.
            if (paramInfo.Modifier != ParameterModifier.Ref && paramInfo.Modifier != ParameterModifier.Out)
                arg = TypeHelper.DefensiveCopyIfNeeded(arg);

            arguments[i] = arg;
        }
        // The array is replaced as a whole, so afterwards Arguments has exactly paramCount
        // entries, even when the call supplied fewer or more.
        e.Arguments = arguments;

        return result;
    }

    #endregion

    #region ExistingMembers check methods

    /// <summary>
    /// Member dispatcher; members of any other kind pass.
    /// </summary>
    private bool Check(Runtime.Types.MemberInfo m)
    {
        if (m is ScriptConstFieldInfo constField)
        {
            return Check(constField);
        }

        if (m is ScriptConstructorInfo ctor)
        {
            return Check(ctor);
        }

        if (m is ScriptFieldBase fieldBase)
        {
            return Check(fieldBase);
        }

        if (m is ScriptPropertyInfo prop)
        {
            return Check(prop);
        }

        if (m is ScriptMethodInfo meth)
        {
            return Check(meth);
        }

        if (m is ScriptTypeInfo type)
        {
            return Check(type);
        }

        return true;
    }

    /// <summary>
    /// Any item found under the name with the given search flags counts as a duplicate declaration.
    /// </summary>
    private bool CheckExistingMembers(Ast.NodeInfo root, RuntimeObject parent, string name)
    {
        if (FindItem(parent, name, SearchFlags.ExistingName) != null)
        {
            Error(root, "cs53");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Reports a duplicate only when an existing item of a kind other than T shares the name;
    /// same-kind items are allowed here, as overloads are checked separately.
    /// </summary>
    private bool CheckExistingMembersNotOfType<T>(Ast.NodeInfo root, RuntimeObject parent, string name, SearchFlags flags = SearchFlags.ExistingName)
    {
        if (FindItems(parent, name, flags).Where(x => x is not T).Any())
        {
            Error(root, "cs53");
            return false;
        }
        return true;
    }

    /// <summary>
    /// An overload collision: an item of kind T with the same name and matching parameter lists.
    /// </summary>
    private bool CheckExistingMembersWithSameNameAndParameters<T>(Ast.NodeInfo root, RuntimeObject parent, string name, List<Parameter> parameters, SearchFlags flags = SearchFlags.ExistingName) where T : ParameterizedMember
    {
        if (FindItems(parent, name, flags).OfType<T>().Where(x => ParametersMatch(x.Parameters, parameters)).Any())
        {
            Error(root, "cs54");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Constructors are looked up under ".ctor"; a static and an instance constructor with equal
    /// parameters do not collide.
    /// </summary>
    private bool CheckExistingCtorWithSameNameAndParameters(Ast.NodeInfo root, RuntimeObject parent, List<Parameter> parameters, bool isStatic, SearchFlags flags = SearchFlags.ExistingName)
    {
        if (FindItems(parent, ".ctor", flags).OfType<ScriptConstructorInfo>()
                                            .Where(x => ParametersMatch(x.Parameters, parameters)
                                                        && x.IsStatic == isStatic).Any())
        {
            Error(root, "cs54");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Rejects a member named like its enclosing type. A dotted name counts as an explicit
    /// interface member: the part before the first dot must name one of the parent's interfaces,
    /// inherited ones included. Example: "IFoo.Bar" passes only if IFoo is among them.
    /// </summary>
    private bool CheckName(Ast.NodeInfo root, TypeInfo parent, string name)
    {
        if (parent != null && parent.Name == name)
        {
            Error(root, "cs55");
            return false;
        }
        if (name.Contains("."))
        {
            string iName = name.Split('.')[0];
            foreach (TypeInfo iType in parent.GetAllInterfaces())
            {
                if (iType.Name == iName)
                {
                    return true;
                }
            }
            Error(root, "cs56", iName);
            return false;
        }
        return true;
    }

    private bool CheckAbstractMemberParentIsAbstract(Ast.NodeInfo root, TypeInfo parent, Modifiers modifiers)
    {
        if ((modifiers & Modifiers.Abstract) != 0 && parent != null && !parent.IsAbstract)
        {
            Error(root, "cs57", root.Text);
            return false;
        }
        return true;
    }

    /// <summary>
    /// An abstract method must have no body, and a non-abstract one must have a body.
    /// </summary>
    private bool CheckMethodBody(Ast.NodeInfo root, Runtime.Types.MethodBase method, Statement body)
    {
        if (method.IsAbstract && body != null)
        {
            Error(root, "cs58");
            return false;
        }
        if (!method.IsAbstract && body == null)
        {
            Error(root, "cs59");
            return false;
        }
        return true;
    }

    private bool CheckAbstractPropertyIsAuto(Ast.NodeInfo root, ScriptPropertyInfo property)
    {
        if (property.IsAbstract && !property.IsAutoProperty)
        {
            Error(root, "cs60");
            return false;
        }
        return true;
    }

    private bool CheckAbstractEventIsAuto(Ast.NodeInfo root, ScriptEventInfo @event)
    {
        if (@event.IsAbstract && !@event.IsAutoEvent)
        {
            Error(root, "cs61");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Inside a static type every member must be declared static.
    /// </summary>
    private bool CheckStaticClassHasStaticMembers(Ast.NodeInfo root, TypeInfo type, Modifiers modifiers)
    {
        if (type != null && type.IsStatic && (modifiers & Modifiers.Static) == 0)
        {
            Error(root, "cs123", root.Text);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Decides whether a type declaration may use a name that already exists. It returns true when
    /// nothing exists, when both declarations are partial, when only one is partial (after
    /// reporting cs143), or when the existing type is not a script type. A different kind (struct
    /// or interface against class) or an existing non-partial script type is a duplicate.
    /// </summary>
    private bool CheckExistingMemberIsNotTypeOrPartialType(Ast.NodeInfo root, INamedItem item, bool isStruct, bool isInterface, bool isPartial)
    {
        if (item == null)
            return true;
        if (item is not TypeInfo type || type.IsValueType != isStruct || type.IsInterface != isInterface)
        {
            Error(root, "cs53");
            return false;
        }
        if (isPartial && type.Modifiers.HasFlag(Modifiers.Partial))
        {
            return true;
        }
        if (isPartial || type.Modifiers.HasFlag(Modifiers.Partial))
        {
            Error(root, "cs143", type.Name);
            return true;
        }
        if (type is not ScriptTypeInfo)
        {
            (type.Parent as INameScope)?.Items.Remove(type);
            return true;
        }

        Error(root, "cs53");
        return false;
    }

    /// <summary>
    /// Merges the modifiers of another partial declaration into the type. When both sides give an
    /// access scope, the two must be equal; either side may omit it. Static and Abstract are only
    /// added, never removed.
    /// </summary>
    private void CheckAndSetPartialTypeModifiers(Ast.NodeInfo root, ScriptTypeInfo type, Modifiers modifiers)
    {
        Modifiers typeModifiers = type.Modifiers;
        Modifiers typeScope = typeModifiers & Modifiers.MaskClassScope;
        Modifiers scope = modifiers & Modifiers.MaskClassScope;

        if (typeScope != Modifiers.None && scope != Modifiers.None && typeScope != scope)
        {
            Error(root, "cs145", type.Name);
            return;
        }

        // Example: an existing internal scope with no scope on the new part keeps internal; no
        // existing scope and a public new part gives public.
        typeModifiers &= ~Modifiers.MaskClassScope;
        typeModifiers |= typeScope | scope;

        if ((modifiers & Modifiers.Static) != 0)
        {
            typeModifiers |= Modifiers.Static;
        }
        if ((modifiers & Modifiers.Abstract) != 0)
        {
            typeModifiers |= Modifiers.Abstract;
        }

        type.SetModifiers(typeModifiers);
    }

    /// <summary>
    /// For a partial type a later part may omit or repeat the base type; a different explicit base
    /// is rejected unless the current base is a ScriptBaseClass. Interface lists are merged in
    /// order without duplicates.
    /// </summary>
    private bool SetAndCheckBaseClass(Ast.NodeInfo root, ScriptTypeInfo type, TypeInfo baseType, TypeInfo[] interfaces)
    {
        if (type.Modifiers.HasFlag(Modifiers.Partial))
        {
            if (type.BaseType is not ScriptBaseClass && baseType != null && type.BaseType != baseType)
            {
                Error(root, "cs144", type.Name);
                return false;
            }
            baseType ??= type.BaseType;
            if (interfaces != null)
            {
                List<TypeInfo> interfaceList = new List<TypeInfo>(type.GetInterfaces());
                foreach (var iface in interfaces)
                {
                    if (!interfaceList.Contains(iface))
                    {
                        interfaceList.Add(iface);
                    }
                }
                interfaces = interfaceList.ToArray();
            }
        }

        // A StackOverflowException from SetBaseType is reported as cs64, the code also used for
        // constructor initializer cycles.
        try
        {
            type.SetBaseType(baseType, interfaces);
            return true;
        }
        catch (StackOverflowException)
        {
            Error(root, "cs64");
            return false;
        }
    }

    /// <summary>
    /// Once a parameter has a default value, every later parameter needs one too, except a params
    /// array. Example: (int a = 1, int b) reports cs134 on b.
    /// </summary>
    private bool CheckParameters(List<Parameter> parameters)
    {
        var seenDefaultValue = false;
        foreach (var param in parameters)
        {
            if (param.HasDefaultValue)
            {
                seenDefaultValue = true;
                continue;
            }
            else if(!param.IsParamArray && seenDefaultValue)
            {
                param.Error("cs134");
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Abstract types and interfaces are rejected here.
    /// </summary>
    private bool CheckTypeIsNotAbstract(Ast.NodeInfo root, TypeInfo type)
    {
        if (type.IsAbstract || type.IsInterface)
        {
            Error(root, "cs135");
            return false;
        }
        return true;
    }
    #endregion

    #region Member checks

    /// <summary>
    /// A constant field needs an initializer that is a constant expression, then gets the shared
    /// initializer cast check.
    /// </summary>
    private bool Check(ScriptConstFieldInfo field)
    {
        if (field.Initializer == null)
        {
            field.Error("cs116");
            return false;
        }
        if (!field.Initializer.IsConstant)
        {
            field.Initializer.Error("cs62");
            return false;
        }
        return CheckFieldBase(field);
    }

    /// <summary>
    /// Checks instance constructors only. If the base type has no parameterless constructor, an
    /// explicit initializer is required. The chain of initializers that call constructors of the
    /// same type is then followed; meeting a constructor already in the chain is a cycle and
    /// reports cs64 on the first initializer.
    /// </summary>
    private bool Check(ScriptConstructorInfo constructor)
    {
        if (constructor.IsStatic)
        {
            return true;
        }
        var parentType = constructor.Parent as ScriptTypeInfo;
        var parentBaseType = parentType.BaseType as ScriptTypeInfo;
        if (!parentBaseType.HasParameterlessConstructor() && constructor.Initializer == null)
        {
            constructor.Error("cs150", parentBaseType.GetName(), 0);
            return false;
        }

        if (constructor.Initializer != null)
        {
            List<ConstructorInfo> ctorList = new();
            ctorList.Add(constructor);
            ConstructorCallExpression current = constructor.Initializer;
            while (current != null)
            {
                ScriptConstructorInfo ctor = current.Constructor as ScriptConstructorInfo;
                // A null or non-script constructor gives a null DeclaringType, which ends the
                // walk, as does an initializer calling a constructor of another type.
                if (ctor?.DeclaringType != parentType)
                {
                    break;
                }
                else if (ctorList.Contains(ctor))
                {
                    constructor.Initializer.Error("cs64");
                    return false;
                }
                ctorList.Add(ctor);
                current = ctor.Initializer;
            }
        }
        return true;
    }

    private bool Check(ScriptFieldBase field)
    {
        if (field is ScriptConstFieldInfo constField)
        {
            return Check(constField);
        }

        return CheckFieldBase(field);
    }

    /// <summary>
    /// The initializer is replaced by its implicit cast to the field type, so later evaluation
    /// stores a value of that type.
    /// </summary>
    private bool CheckFieldBase(ScriptFieldBase field)
    {
        if (field.Initializer != null)
        {
            if (!TypeHelper.TryImplicitCast(field, field.Initializer, field.Type, out Expr expr))
            {
                field.Initializer.Error("cs63", field.Initializer.Type.GetName(), field.Type.GetName());
                return false;
            }
            field.Initializer = expr;
        }
        return true;
    }

    /// <summary>
    /// Abstract methods have no body to analyse; any other method passes only when
    /// CodeAnalysis.AnalyseMethod returns false.
    /// </summary>
    private bool Check(ScriptMethodInfo method)
    {
        if (method.IsAbstract)
        {
            return true;
        }
        return !CodeAnalysis.AnalyseMethod(method);
    }

    /// <summary>
    /// Auto-properties pass. A script accessor without a body fails with cs59; otherwise each
    /// accessor goes through the member dispatcher, so script accessors get the method check.
    /// </summary>
    private bool Check(ScriptPropertyInfo property)
    {
        if (property.IsAutoProperty)
        {
            return true;
        }
        if (property.GetMethod is ScriptMethodInfo getter && getter.Body == null)
        {
            property.GetMethod.Error("cs59");
            return false;
        }
        if (property.SetMethod is ScriptMethodInfo setter && setter.Body == null)
        {
            property.SetMethod.Error("cs59");
            return false;
        }

        if (property.GetMethod != null && !Check((Runtime.Types.MemberInfo)property.GetMethod))
        {
            return false;
        }
        if (property.SetMethod != null && !Check((Runtime.Types.MemberInfo)property.SetMethod))
        {
            return false;
        }
        return true;
    }

    #endregion

    #region Type check

    /// <summary>
    /// Interfaces pass. BuildMemberTables runs first because the VMT and IMT queries read those
    /// tables. Every override error is reported, not just the first. Then unimplemented abstract
    /// members of a non-abstract type, unimplemented interface members, and a base type that needs
    /// constructor arguments while the type declares none are reported.
    /// </summary>
    private bool Check(ScriptTypeInfo t)
    {
        if (t.IsInterface)
        {
            return true;
        }

        t.BuildMemberTables();
        bool result = true;
        foreach (var overrideError in t.VMT.GetOverrideErrors())
        {
            result = false;
            var member = overrideError.OverrideMember as Runtime.Types.MemberInfo;
            if (overrideError.Result == SignatureResult.ReturnTypesNotMatch)
            {
                member.Error("cs121", member.Name);
                continue;
            }
            if (overrideError.Result == SignatureResult.AccessModifiersNotMatch)
            {
                member.Error("cs137", member.Name);
                continue;
            }
            if (overrideError.Result == SignatureResult.AccessorsNotMatch)
            {
                member.Error("cs138", member.Name);
                continue;
            }
            if (overrideError.Result == SignatureResult.NotMatch)
            {
                member.Error("cs139", member.Name);
                continue;
            }
        }

        var abstractMembers = t.VMT.GetNotImplementedAbstractMembers();
        if (!t.IsAbstract && abstractMembers.Any())
        {
            result = false;
            // All missing abstract members go into one message. Example: members A and B give "A,
            // B".
            t.Error("cs120", string.Join(", ", abstractMembers.Select(x => x.Name).ToArray()));
        }

        foreach (var member in t.IMT.GetNotImplementedInterfaceMembers())
        {
            result = false;
            var memberInfo = member as Runtime.Types.MemberInfo;
            // Each missing interface member is reported separately as DeclaringType.Member.
            t.Error("cs119", memberInfo.DeclaringType.Name + "." + memberInfo.Name);
        }

        var baseType = t.BaseType as ScriptTypeInfo;
        if (!baseType.HasParameterlessConstructor() && !t.HasConstructors())
        {
            result = false;
            t.Error("cs150", baseType.GetName(), 0);
        }

        return result;
    }

    #endregion

    /// <summary>
    /// After the operand check, the operand and target types must be related in either direction.
    /// Example: object as string passes because string is assignable to object; two unrelated types
    /// report cs63.
    /// </summary>
    private bool Check(AsOperation o)
    {
        if (!CheckUnaryOperationBase(o))
        {
            return false;
        }
        if (!o.Operand.Type.IsAssignableFrom(o.AsType) && !o.AsType.IsAssignableFrom(o.Operand.Type))
        {
            o.Error("cs63", o.Operand.Type.GetName(), o.AsType.GetName());
            return false;
        }
        return true;
    }
}

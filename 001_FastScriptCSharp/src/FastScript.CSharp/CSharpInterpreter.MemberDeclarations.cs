/*
 * Turns parse-tree nodes for delegates, enums, events, fields, interfaces, methods, extension
 * methods and operators into script runtime objects, and checks them as it goes. Declarations are
 * handled over several passes. An early pass validates a declaration, creates its runtime object
 * and stores it in `_cache` keyed by the declaration's node. Later passes fetch that object by the
 * same node and attach initializers, bodies, accessors or resolved constant values. A declaration
 * that fails a check is reported through `Error` and is never cached, so later passes find nothing
 * for it and skip it.
 */
using FastScript.Ast;
using FastScript.Interpreter;
using FastScript.Runtime;
using FastScript.Runtime.Statements;
using FastScript.Runtime.Types;
using FastScript.Runtime.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FastScript.CSharp
{
    public partial class CSharpInterpreter : InterpreterBase
    {
        /// <summary>
        /// Modifier mask passed to `ParseModifiers` for declarations that take only access
        /// modifiers, and used to pick the access bits out of a modifier set.
        /// </summary>
        private const Modifiers AccessModifiers = Modifiers.AccessModifiers;

        /// <summary>
        /// Runs the checks in order (name clash, return type, modifiers, parameters) and stops at
        /// the first failure without creating anything. Unlike enums, the delegate is not added to
        /// `_cache` or to the type system's type list here; it is only constructed with `parent`.
        /// </summary>
        private void ParseDelegateDefinition(NodeInfo root, RuntimeObject parent)
        {
            var definitionNode = root.GetNode("delegate_definition");
            var identNode = definitionNode.GetNode("ident");
            var name = identNode.Text;
            if (!CheckExistingMembers(identNode, parent, name))
                return;
            if (!ParseType(definitionNode.GetNode("type"), parent, out var type))
                return;
            if (!ParseModifiers(root, AccessModifiers, out var modifiers))
                return;
            if (!ParseParameters(definitionNode, parent, out var parameters))
                return;
            new ScriptDelegateInfo(parent, name, modifiers, type, parameters.ToArray())
                .SetPos(identNode);
        }

        /// <summary>
        /// Returns `int` when the enum declares no underlying type, or when the declared type fails
        /// to parse. The integral `TypeCode` values from SByte to UInt64 are contiguous, so one
        /// range test accepts exactly the eight integer types. For example, a `char` base has
        /// `TypeCode.Char`, which is below SByte, so cs142 is reported and `int` is kept.
        /// </summary>
        private Type ParseEnumUnderlyingType(NodeInfo root, RuntimeObject parent)
        {
            Type type = typeof(int);
            if (!root.IsNull)
            {
                if (ParseType(root, parent, out TypeInfo enumType))
                {
                    if (enumType.TypeCode < System.TypeCode.SByte ||
                        enumType.TypeCode > System.TypeCode.UInt64)
                    {
                        Error(root, "cs142");
                    }
                    else
                    {
                        type = enumType.UnderlyingSystemType;
                    }
                }
            }

            return type;
        }

        /// <summary>
        /// A missing initializer is valid and returns true. A non-constant expression reports cs62
        /// and clears `Initializer`, so constant resolution never sees a non-constant value; false
        /// is returned in both failure cases.
        /// </summary>
        private bool ParseEnumInitializer(NodeInfo root, ScriptEnumMemberInfo member)
        {
            if (!root.IsNull)
            {
                member.Initializer = ParseExpression(root, member);
                if (member.Initializer == null)
                    return false;
                if (!member.Initializer.IsConstant)
                {
                    Error(root, "cs62");
                    member.Initializer = null;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// In `CreateTypeDefinitions` this creates the enum, registers it and caches it under
        /// `root`. In every other pass it only returns the instance cached for the same `root`, or
        /// null if the first pass rejected the declaration.
        /// </summary>
        private ScriptEnumInfo ParseEnumDefinition(NodeInfo root, RuntimeObject parent, Pass pass)
        {
            if (pass == Pass.CreateTypeDefinitions)
            {
                var definitionNode = root.GetNode("enum_definition");
                var identNode = definitionNode.GetNode("ident");
                var name = identNode.Text;
                if (!CheckExistingMembers(identNode, parent, name))
                    return null;
                if (!ParseModifiers(root, AccessModifiers, out var modifiers))
                    return null;
                var type = ParseEnumUnderlyingType(definitionNode.GetNode("type"), parent);
                var enumInfo = new ScriptEnumInfo(parent, name, type, modifiers);
                enumInfo.SetPos(identNode);
                // Registering the enum in the type system's list happens in the type-definition
                // pass, so later passes can resolve the enum by name.
                enumInfo.TypeSystem().Types.Add(enumInfo);
                _cache.AddEnum(root, enumInfo);
                return enumInfo;
            }

            if (!_cache.GetEnum(root, out ScriptEnumInfo enum_))
                return null;

            return enum_;
        }

        /// <summary>
        /// Called once per pass, and each call walks the member declarators in source order.
        /// `CreateConstantDefinitions` creates and caches the members, `CreateConstantInitializers`
        /// parses explicit values, and `ResolveConstants` computes the final values. Members
        /// skipped in the first pass have no cache entry, so the other passes skip them as well.
        /// </summary>
        private void ParseEnumMembers(NodeInfo root, RuntimeObject parent, Pass pass)
        {
            var definitionNode = root.GetNode("enum_definition");
            // `parent` is expected to be an `EnumInfo`; its underlying type code drives the
            // arithmetic for implicit member values.
            var underlyingTypeCode = (parent as EnumInfo).EnumUnderlyingType.TypeCode;
            // Running value offered to each member during `ResolveConstants`. It starts as boxed
            // `int` 0 and, after each member, becomes that member's `Init` result plus one.
            var currentValue = (object)0;
            foreach (var memberNode in definitionNode.GetNodes("enum_member_declarator"))
            {
                var identNode = memberNode.GetNode("ident");
                if (pass == Pass.CreateConstantDefinitions)
                {
                    var name = identNode.Text;
                    var declaringType = parent as TypeInfo;
                    if (!CheckName(identNode, declaringType, name))
                        continue;
                    if (!CheckExistingMembers(identNode, parent, name))
                        continue;
                    var newMember = new ScriptEnumMemberInfo(parent, name);
                    newMember.SetPos(identNode);
                    _cache.AddEnumMember(memberNode, newMember);
                }
                else if (_cache.GetEnumMember(memberNode, out ScriptEnumMemberInfo member))
                {
                    if (pass == Pass.CreateConstantInitializers)
                    {
                        // Either outcome moves on to the next member; a failed initializer has
                        // already been reported or cleared by `ParseEnumInitializer`.
                        if (ParseEnumInitializer(memberNode.GetNode("expression"), member))
                            continue;
                    }
                    else if (pass == Pass.ResolveConstants)
                    {
                        try
                        {
                            // The addition is done in the enum's underlying type, so the next
                            // implicit value follows that type's arithmetic. For example, if the
                            // first member's `Init(0)` yields 0, the next member is offered 1.
                            // When an exception is caught below, `currentValue` keeps its previous
                            // value.
                            currentValue = OpHelper.Op(BinaryOp.Addition,
                                underlyingTypeCode, underlyingTypeCode,
                                member.Init(currentValue),
                                1);
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                            // An `ArgumentOutOfRangeException` from `Init` or from the addition is
                            // reported as cs141 on this member's name.
                            Error(identNode, "cs141");
                        }
                        catch (StackOverflowException)
                        {
                            // A `StackOverflowException` raised while initialising this member is
                            // reported as cs64.
                            Error(identNode, "cs64");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts `event_add` and `event_remove` children. A second add or a second remove reports
        /// cs77 and returns at once, so `count` is 0, 1 or 2 after the loop. Zero accessors make
        /// the event field-like with a backing field. Exactly one reports cs83. With both present,
        /// each must have a body, otherwise cs59 is reported.
        /// </summary>
        private bool ParseEventAccessor(NodeInfo root, ScriptEventInfo @event)
        {
            int count = 0;
            foreach (var childNode in root.GetNodes(null))
            {
                if (childNode.Name == "event_add")
                {
                    if (@event.AddMethod != null)
                    {
                        Error(childNode, "cs77");
                        return false;
                    }
                    // The assignment target is evaluated before the right-hand side, so
                    // `CreateAddMethod` runs before `@event.AddMethod` is read as the parent for
                    // parsing the body.
                    @event.CreateAddMethod("value").Body = ParseMethodBody(childNode.GetNode("method_body"), @event.AddMethod);
                    count++;
                }
                else if (childNode.Name == "event_remove")
                {
                    if (@event.RemoveMethod != null)
                    {
                        Error(childNode, "cs77");
                        return false;
                    }
                    @event.CreateRemoveMethod("value").Body = ParseMethodBody(childNode.GetNode("method_body"), @event.RemoveMethod);
                    count++;
                }
            }

            if (count == 0)
            {
                @event.CreateBackingField();
            }
            else
            {
                if (count != 2)
                {
                    Error(root, "cs83");
                    return false;
                }

                // `ParseMethodBody` returns null when the accessor has neither a block nor an
                // expression body, and that case is reported here as cs59.
                if (@event.AddMethod != null && @event.AddMethod.Body == null)
                {
                    Error(root, "cs59");
                    return false;
                }

                if (@event.RemoveMethod != null && @event.RemoveMethod.Body == null)
                {
                    Error(root, "cs59");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// In `CreateMemberDefinitions` this validates the declaration and caches a
        /// `ScriptEventInfo` under `root`. In `CreateMemberInitializers` it fetches that event and
        /// parses its accessors. `parent` is used as a `TypeInfo` without a null test.
        /// </summary>
        private void ParseEventDeclaration(NodeInfo root, RuntimeObject parent, Pass pass)
        {
            var declarationNode = root.GetNode("event_declaration");
            var identNode = declarationNode.GetNode("ident");
            if (pass == Pass.CreateMemberDefinitions)
            {
                var name = ParseMemberName(declarationNode);
                var declaringType = parent as TypeInfo;
                // A dot in the name comes only from `ParseMemberName` joining an explicit
                // interface prefix, so it marks an explicit interface implementation.
                var isExplicit = name.Contains(".");
                var isValueType = declaringType.IsValueType;
                var isInterface = declaringType.IsInterface;
   
                if (!CheckName(identNode, declaringType, name))
                    return;
                if (!CheckExistingMembers(identNode, parent, name))
                    return;
                if (!ParseBaseType(declarationNode.GetNode("base_type"), parent, out TypeInfo type))
                    return;
                // The event's type must resolve to a delegate type; any other type reports cs84 on
                // the event name.
                if (!(type is DelegateInfo delegateType))
                {
                    Error(identNode, "cs84");
                    return;
                }

                // Chooses the mask handed to `ParseModifiers` from the declaration context.
                // Explicit implementations get an empty mask, interface members get access
                // modifiers plus `abstract`, struct members get private/internal/public/static,
                // and class members get the full set.
                var defaultModifiers = isExplicit
                    ? default(Modifiers)
                    : isInterface
                        ? Modifiers.Protected | Modifiers.Internal | Modifiers.Public | Modifiers.Abstract
                        : isValueType
                            ? Modifiers.Private | Modifiers.Internal | Modifiers.Public | Modifiers.Static
                            : AccessModifiers | Modifiers.Abstract | Modifiers.Virtual | Modifiers.Override | Modifiers.Sealed | Modifiers.Static;
                if (!ParseModifiers(root,
                    defaultModifiers,
                    out Modifiers modifiers))
                    return;
                if (!CheckAbstractMemberParentIsAbstract(identNode, declaringType, modifiers))
                    return;
                if (!CheckStaticClassHasStaticMembers(identNode, declaringType, modifiers))
                    return;

                var @event = new ScriptEventInfo(parent, name, delegateType, modifiers);
                @event.SetPos(identNode);
                _cache.AddEvent(root, @event);
            }
            else if (pass == Pass.CreateMemberInitializers)
            {
                if (!_cache.GetEvent(root, out ScriptEventInfo @event))
                    return;

                // The result of `ParseEventAccessor` is not used, so the abstract-event check
                // below runs even when accessor parsing reported an error.
                ParseEventAccessor(declarationNode.GetNode("event_accessor"), @event);
                CheckAbstractEventIsAuto(identNode, @event);
            }
        }

        /// <summary>
        /// A missing initializer skips parsing but still runs `Check` on the field; a failed parse
        /// returns false without calling `Check`.
        /// </summary>
        private bool ParseFieldInitializer(NodeInfo root, ScriptFieldBase @field)
        {
            if (!root.IsNull)
            {
                // A static field is its own parsing scope. An instance field's initializer is
                // parsed inside a new private static `ScriptMethodInfo` owned by the field, with a
                // null name and the field's type.
                var parentOrField = @field.IsStatic
                    ? @field as RuntimeObject
                    : new ScriptMethodInfo(@field, null, @field.Type, Modifiers.Private | Modifiers.Static, false);
                @field.Initializer = ParseExpression(root, parentOrField);
                if (@field.Initializer == null)
                    return false;
            }

            return Check(@field);
        }

        /// <summary>
        /// One declaration can declare several variables. Each `variable_declarator` is checked,
        /// created and cached separately, while the type and modifiers come from the shared `root`,
        /// so every declarator gets the same type and modifiers.
        /// </summary>
        private void ParseFieldDeclaration(NodeInfo root, RuntimeObject parent, Pass pass)
        {
            var declarationNode = root.GetNode("field_declaration");
            foreach (var declaratorNode in declarationNode.GetNodes("variable_declarator"))
            {
                if (pass == Pass.CreateMemberDefinitions)
                {
                    var identNode = declaratorNode.GetNode("ident");
                    var name = identNode.Text;
                    var declaringType = parent as TypeInfo;
                    var isValueType = declaringType.IsValueType;
                    if (!CheckName(identNode, declaringType, name))
                        continue;
                    if (!CheckExistingMembers(identNode, parent, name))
                        continue;
                    if (!ParseType(root.GetNode("type"), parent, out TypeInfo type))
                        continue;
                    // Structs get the restricted access set; other types get every access
                    // modifier. Both allow `static` and `readonly`.
                    var defaultModifiers = isValueType
                        ? Modifiers.Private | Modifiers.Internal | Modifiers.Public | Modifiers.Static | Modifiers.Readonly
                        : AccessModifiers | Modifiers.Static | Modifiers.Readonly;
                    if (!ParseModifiers(root, defaultModifiers, out Modifiers modifiers))
                        continue;
                    if (!CheckStaticClassHasStaticMembers(identNode, declaringType, modifiers))
                        continue;

                    var field = new ScriptFieldInfo(parent, name, type, modifiers);
                    field.SetPos(identNode);
                    _cache.AddField(declaratorNode, field);
                }
                else if (pass == Pass.CreateMemberInitializers)
                {
                    if (!_cache.GetField(declaratorNode, out ScriptFieldInfo field))
                        continue;

                    ParseFieldInitializer(declaratorNode.GetNode("expression"), field);
                }
            }
        }

        /// <summary>
        /// Collects every `base_type` child in order. A type listed twice reports cs52, and a type
        /// that is not an interface reports cs140 with its name. Either failure returns false with
        /// `interfaces` left null. No base types gives an empty array and true.
        /// </summary>
        private bool ParseBaseInterfaces(NodeInfo root, RuntimeObject parent, out TypeInfo[] interfaces)
        {
            interfaces = null;
            var list = new List<TypeInfo>();
            var baseClassesNode = root.GetNode("base_classes");
            foreach (var nonTerminalNode in baseClassesNode.GetNodes(null))
            {
                if (nonTerminalNode.Name == "base_type")
                {
                    if (!ParseBaseType(nonTerminalNode, parent, out TypeInfo item))
                        return false;
                    if (list.Contains(item))
                    {
                        Error(nonTerminalNode, "cs52");
                        return false;
                    }

                    if (!item.IsInterface)
                    {
                        Error(nonTerminalNode, "cs140", item.GetName());
                        return false;
                    }
                    list.Add(item);
                }
            }

            interfaces = list.ToArray();
            return true;
        }

        /// <summary>
        /// In `CreateTypeDefinitions` the name is looked up first. A matching partial interface is
        /// reused and its modifiers are merged, otherwise a new interface is created and
        /// registered. Each declaration node, including each partial part, is cached as pointing to
        /// the one shared interface. Later passes fetch it, and in `CreateMemberDefinitions` the
        /// base interfaces are resolved and set with no base class.
        /// </summary>
        private ScriptTypeInfo ParseInterfaceDefinition(NodeInfo root, RuntimeObject parent, Pass pass)
        {
            if (pass == Pass.CreateTypeDefinitions)
            {
                var definitionNode = root.GetNode("interface_definition");
                var identNode = definitionNode.GetNode("ident");
                var name = identNode.Text;
                var existingMember = FindItem(parent, name, SearchFlags.NamespaceBasedMembers);
                // The result of `ParseModifiers` is not tested here; `modifiers` is still used to
                // detect `partial` and to build or merge the interface.
                ParseModifiers(root, AccessModifiers | Modifiers.Partial, out Modifiers modifiers);
                var isPartial = (modifiers & Modifiers.Partial) != 0;
                if (!CheckExistingMemberIsNotTypeOrPartialType(identNode, existingMember, false, true, isPartial))
                    return null;

                var @interface = existingMember as ScriptTypeInfo;
                if (@interface == null)
                {
                    @interface = new ScriptTypeInfo(parent, name, modifiers, false, true);
                    @interface.SetPos(identNode);
                    @interface.TypeSystem().Types.Add(@interface);
                }
                else
                {
                    CheckAndSetPartialTypeModifiers(identNode, @interface, modifiers);
                }
                
                _cache.AddInterface(root, @interface);
                return @interface;
            }
            else
            {
                if (!_cache.GetInterface(root, out ScriptTypeInfo @interface))
                    return null;

                if (pass == Pass.CreateMemberDefinitions)
                {
                    var definitionNode = root.GetNode("interface_definition");
                    var identNode = definitionNode.GetNode("ident");
                    if (!ParseBaseInterfaces(definitionNode, parent, out TypeInfo[] interfaces))
                        return null;
                    if (!SetAndCheckBaseClass(identNode, @interface, null, interfaces))
                        return null;
                }
                return @interface;
            }
        }

        /// <summary>
        /// Only properties, indexers and methods are dispatched to their parsers, and each passes
        /// `pass` through. Any other member kind reports cs86 only in `CreateMemberDefinitions`, so
        /// the error is not repeated in the following passes. The range test relies on the declared
        /// order of `Pass` values.
        /// </summary>
        private void ParseInterfaceMembers(NodeInfo root, RuntimeObject parent, Pass pass)
        {
            foreach (var declarationNode in root.GetNodes("class_member_declaration"))
            {
                if (pass >= Pass.CreateMemberDefinitions && pass <= Pass.CreateMemberInitializers)
                {
                    if (declarationNode.HasNode("regular_property_declaration"))
                        ParseRegularPropertyDeclaration(declarationNode, parent, pass);
                    else if (declarationNode.HasNode("index_property_declaration"))
                        ParseIndexPropertyDeclaration(declarationNode, parent, pass);
                    else if (declarationNode.HasNode("method_declaration"))
                        ParseMethodDeclaration(declarationNode, parent, pass);
                    else if (pass == Pass.CreateMemberDefinitions)
                        Error(declarationNode, "cs86");
                }
            }
        }

        /// <summary>
        /// Example: an explicit interface text of `IFoo` with the identifier `Bar` gives
        /// `IFoo.Bar`; a null or empty interface text gives just `Bar`.
        /// </summary>
        private string ParseMemberName(NodeInfo root)
        {
            var explicitInterfaceNode = root.GetNode("explicit_interface");
            var identNode = root.GetNode("ident");
            var explicitInterface = explicitInterfaceNode.Text;
            var name = identNode.Text;
            return string.IsNullOrEmpty(explicitInterface) ? name : $"{explicitInterface}.{name}";
        }

        private IEnumerable<INamedItem> FindItems(RuntimeObject parent, string name, SearchFlags flags = SearchFlags.NamespaceBasedMembers)
        {
            return parent.FindItems(name, flags);
        }

        /// <summary>
        /// Returns the first match from `FindItems`, or null when nothing has that name.
        /// </summary>
        private INamedItem FindItem(RuntimeObject parent, string name, SearchFlags flags = SearchFlags.NamespaceBasedMembers)
        {
            return FindItems(parent, name, flags)
                .FirstOrDefault();
        }

        /// <summary>
        /// Also handles local functions: a `local_function_declaration` root switches the lookup to
        /// local members, and `parent` may then not be a type, hence the null guards. Other members
        /// with the same name but a different kind are rejected first. Methods with the same name
        /// are then rejected only when their parameters match, which lets overloads through. The
        /// return type is read from `root` rather than `declarationNode`.
        /// </summary>
        private void ParseMethodDeclaration(NodeInfo root, RuntimeObject parent, Pass pass)
        {
            var declarationNode = root.GetNode("method_declaration");
            var identNode = declarationNode.GetNode("ident");
            if (pass == Pass.CreateMemberDefinitions)
            {
                var name = ParseMemberName(declarationNode);
                var declaringType = parent as TypeInfo;
                var isExplicit = name.Contains(".");
                var isValueType = declaringType == null ? false : declaringType.IsValueType;
                var isInterface = declaringType == null ? false : declaringType.IsInterface;
                var isLocal = root.Name == "local_function_declaration";
                var flags = isLocal ? SearchFlags.LocalBasedMembers : SearchFlags.NamespaceBasedMembers;

                if (!CheckName(identNode, declaringType, name))
                    return;
                if (!CheckExistingMembersNotOfType<MethodInfo>(identNode, parent, name, flags))
                    return;
                if (!ParseParameters(declarationNode, parent, out List<Parameter> parameters))
                    return;
                if (!CheckExistingMembersWithSameNameAndParameters<MethodInfo>(identNode, parent, name, parameters, flags))
                    return;

                if (!ParseType(root.GetNode("type"), parent, out TypeInfo type))
                    return;

                // Same context-based mask as for events, except that struct methods may also be
                // `override`.
                var defaultModifiers = isExplicit
                    ? default(Modifiers)
                    : isInterface
                        ? Modifiers.Protected | Modifiers.Internal | Modifiers.Public | Modifiers.Abstract
                        : isValueType
                            ? Modifiers.Private | Modifiers.Internal | Modifiers.Public | Modifiers.Override | Modifiers.Static
                            : AccessModifiers | Modifiers.Abstract | Modifiers.Virtual | Modifiers.Override | Modifiers.Sealed | Modifiers.Static;
                if (!ParseModifiers(root,
                    defaultModifiers,
                    out Modifiers modifiers))
                    return;
                if (!CheckAbstractMemberParentIsAbstract(identNode, declaringType, modifiers))
                    return;
                if (!CheckStaticClassHasStaticMembers(identNode, declaringType, modifiers))
                    return;

                // The result of `CheckParameters` is not used; the method is created and cached
                // regardless.
                CheckParameters(parameters);
                var method = new ScriptMethodInfo(parent, name, type, modifiers, isLocal);
                method.AssignParameters(parameters);
                method.SetPos(identNode);
                _cache.AddMethod(root, method);
            }
            else if (pass == Pass.CreateMemberInitializers)
            {
                if (!_cache.GetMethod(root, out ScriptMethodInfo method))
                    return;

                // The body is attached only after `CheckMethodBody` accepts it; otherwise the
                // cached method keeps no body and `Check` is not run.
                var body = ParseMethodBody(declarationNode.GetNode("method_body"), method);
                if (!CheckMethodBody(identNode, method, body))
                    return;

                method.Body = body;
                Check(method);
            }
        }

        /// <summary>
        /// Same two-pass shape as `ParseMethodDeclaration`. In addition, the declaring type must be
        /// static and not nested, otherwise cs122 is reported, and the method is marked as an
        /// extension before it is cached. Modifiers are limited to access modifiers and `static`.
        /// </summary>
        private void ParseExtensionMethodDeclaration(NodeInfo root, RuntimeObject parent, Pass pass)
        {
            var extensionMethodDeclarationNode = root.GetNode("extension_method_declaration");
            var identNode = extensionMethodDeclarationNode.GetNode("ident");
            if (pass == Pass.CreateMemberDefinitions)
            {
                var name = ParseMemberName(extensionMethodDeclarationNode);
                TypeInfo declaringType = parent as TypeInfo;

                if (!CheckName(identNode, declaringType, name))
                    return;
                if (!CheckExistingMembersNotOfType<MethodInfo>(identNode, parent, name))
                    return;
                if (!ParseParameters(extensionMethodDeclarationNode, parent, out List<Parameter> parameters))
                    return;
                if (!CheckExistingMembersWithSameNameAndParameters<MethodInfo>(identNode, parent, name, parameters))
                    return;
                if (!ParseType(root.GetNode("type"), parent, out TypeInfo type))
                    return;
                if (!ParseModifiers(root, AccessModifiers | Modifiers.Static, out Modifiers modifiers))
                    return;
                if (!declaringType.IsStatic || declaringType.IsNested)
                {
                    Error(identNode, "cs122");
                    return;
                }
                if (!CheckStaticClassHasStaticMembers(identNode, declaringType, modifiers))
                    return;
                var method = new ScriptMethodInfo(parent, name, type, modifiers, false);
                method.AssignParameters(parameters);
                method.SetIsExtension();
                method.SetPos(identNode);
                _cache.AddMethod(root, method);
            }
            else if (pass == Pass.CreateMemberInitializers)
            {
                if (!_cache.GetMethod(root, out ScriptMethodInfo method))
                    return;
                var body = ParseMethodBody(extensionMethodDeclarationNode.GetNode("method_body"), method);
                if (!CheckMethodBody(identNode, method, body))
                    return;

                method.Body = body;
                Check(method);
            }
        }

        /// <summary>
        /// Wraps an expression body in a single statement. A void method runs the expression as a
        /// statement; anything else returns the expression, with the return statement bound to
        /// `parent` as a `ScriptMethodInfo`, or null if `parent` is not one.
        /// </summary>
        private Statement ParseLambdaExpression(NodeInfo root, RuntimeObject parent)
        {
            ParseExpression(root.GetNode("expression"), parent, out Expression expr);
            var statement = parent is MethodBase method && method.IsVoid
                ? (Statement)new ExpressionStatement(parent) { Expression = expr }
                : (Statement)new ReturnStatement(parent, parent as ScriptMethodInfo) { Expression = expr };
            statement.SetPos(root);
            Check(statement);
            return statement;
        }

        /// <summary>
        /// The first `block` or `lambda_expression` child decides the body. Null means neither was
        /// found, which callers treat as a missing body.
        /// </summary>
        private Statement ParseMethodBody(NodeInfo root, RuntimeObject parent)
        {
            foreach (var node in root.GetNodes(null))
            {
                if (node.Name == "block")
                    return ParseBlock(node, parent);
                if (node.Name == "lambda_expression")
                    return ParseLambdaExpression(node, parent);
            }

            return null;
        }

        /// <summary>
        /// `implicit` and `explicit` map to conversion names only with one parameter, and binary
        /// operators need two. A symbol known to both the binary and unary lookups is therefore
        /// resolved by its parameter count. Any other combination returns null, which the caller
        /// reports as cs94.
        /// </summary>
        private string GetOpMethodName(string op, int paramsCount)
        {
            if (op == "implicit" && paramsCount == 1)
                return "op_Implicit";
            if (op == "explicit" && paramsCount == 1)
                return "op_Explicit";
            var binaryOp = GetBinaryOp(op);
            if (binaryOp != null && paramsCount == 2)
                return binaryOp.Value.GetOpMethodName();
            var unaryOp = GetUnaryOp(op);
            if (unaryOp != null && paramsCount == 1)
                return unaryOp.Value.GetOpMethodName();
            return null;
        }

        /// <summary>
        /// At least one of two types must be the declaring type: the first parameter, or the second
        /// one, which is the second parameter for binary operators and otherwise `returnType`. For
        /// unary operators the caller passes a null `returnType`, so only the first parameter
        /// counts. `parameters` holds one or two entries here, because any other count has already
        /// failed the operator name lookup.
        /// </summary>
        private bool CheckMethodSignature(TypeInfo parent,
            List<Parameter> parameters,
            TypeInfo returnType)
        {
            var firstParameterType = parameters[0].Type;
            var secondParameterType = parameters.Count == 2 ? parameters[1].Type : returnType;
            return (firstParameterType == parent || secondParameterType == parent);
        }

        private void ParseOperatorDeclaration(NodeInfo root, RuntimeObject parent, Pass pass)
        {
            var declarationNode = root.GetNode("operator_declaration");
            var opNode = declarationNode.GetNode("op");
            var methodDeclarationNode = declarationNode.GetNode("op_method_declaration");
            if (pass == Pass.CreateMemberDefinitions)
            {
                if (!ParseType(declarationNode.GetNode("type"), parent, out TypeInfo type))
                    return;
                if (!ParseParameters(methodDeclarationNode, parent, out var parameters))
                    return;
                var name = GetOpMethodName(opNode.Text, parameters.Count);
                if (name == null)
                {
                    Error(opNode, "cs94");
                    return;
                }
                // Only conversions compare return types when looking for clashes, so `implicit
                // operator int(Foo)` and `implicit operator long(Foo)` can coexist. Every other
                // operator clashes on parameters alone and reports cs54.
                var returnType = (name == "op_Implicit" || name == "op_Explicit") ? type : null;
                if (FindItems(parent, name)
                    .OfType<ScriptMethodInfo>()
                    .Where(x => ParametersMatch(x.Parameters, parameters) && (returnType == null || x.ReturnType == returnType))
                    .Any())
                {
                    Error(opNode, "cs54");
                    return;
                }
                if (!ParseModifiers(root, AccessModifiers | Modifiers.Static, out Modifiers modifiers))
                    return;
                // An operator without `static` reports cs95.
                if ((modifiers & Modifiers.Static) == 0)
                {
                    Error(opNode, "cs95");
                    return;
                }
                if (!CheckMethodSignature(parent as TypeInfo, parameters, returnType))
                {
                    // A signature that does not involve the declaring type reports cs96 for one
                    // parameter and cs97 for two.
                    if (parameters.Count == 1)
                        Error(opNode, "cs96");
                    else
                        Error(opNode, "cs97");
                    return;
                }

                var method = new ScriptMethodInfo(parent, name, type, modifiers, false);
                method.AssignParameters(parameters);
                method.SetPos(opNode);
                _cache.AddOperator(root, method);
            }
            else if (pass == Pass.CreateMemberInitializers)
            {
                if (!_cache.GetOperator(root, out ScriptMethodInfo method))
                    return;

                var body = ParseMethodBody(methodDeclarationNode.GetNode("method_body"), method);
                if (!CheckMethodBody(opNode, method, body))
                    return;

                method.Body = body;
                Check(method);
            }
        }

        /// <summary>
        /// An accessor may carry only access modifiers. If it has any, their masked flag value must
        /// be numerically below the property's own, otherwise cs78 is reported, so the outcome
        /// depends on the bit order of `Modifiers`. `numModifiers` counts accessors that carry
        /// access modifiers and `numAccessors` counts every accepted accessor. Neither counter
        /// changes when false is returned.
        /// </summary>
        private bool ParseGetterSetterModifiers(NodeInfo root,
            ScriptPropertyInfo property,
            out Modifiers modifiers,
            ref int numAccessors,
            ref int numModifiers)
        {
            if (!ParseModifiers(root, AccessModifiers, out modifiers))
                return false;
            if ((modifiers & AccessModifiers) != 0)
            {
                if ((modifiers & AccessModifiers) >= (property.Modifiers & AccessModifiers))
                {
                    Error(root, "cs78");
                    return false;
                }

                numModifiers++;
            }
            numAccessors++;
            return true;
        }
    }
}

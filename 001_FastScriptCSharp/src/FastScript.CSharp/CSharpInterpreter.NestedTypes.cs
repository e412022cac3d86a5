using System;
using System.Collections.Generic;
using System.Linq;
using FastScript.Ast;
using FastScript.Runtime;
using FastScript.Runtime.Expressions;
using FastScript.Runtime.Operations;
using FastScript.Runtime.Types;
using FastScript.Runtime.Utils;
using FastScript.Interpreter;

namespace FastScript.CSharp;

public partial class CSharpInterpreter : InterpreterBase
{
    /// <summary>
    /// The passes run in declared order, and ApplyUsings compares them with &lt;=, so reordering
    /// these members changes which passes see resolved usings.
    /// </summary>
    private enum Pass
    {
        CreateNamespaces,
        ResolveUsings,
        CreateTypeDefinitions,
        CreateConstantDefinitions,
        CreateConstantInitializers,
        ResolveConstants,
        CreateDelegates,
        CreateMemberDefinitions,
        CreateMemberInitializers
    }

    private partial class Cache
    {
        /// <summary>
        /// Every table is keyed by a node position, so a node and its cached item are matched by
        /// where the node sits in the source.
        /// </summary>
        private class CacheItems
        {
            public Dictionary<int, ScriptEventInfo> Events = new();
            public Dictionary<int, ScriptTypeInfo> Classes = new();
            public Dictionary<int, ScriptTypeInfo> Structs = new();
            public Dictionary<int, ScriptTypeInfo> Interfaces = new();
            public Dictionary<int, ScriptEnumInfo> Enums = new();
            public Dictionary<int, ScriptEnumMemberInfo> EnumMembers = new();
            public Dictionary<int, ScriptMethodInfo> Operators = new();
            public Dictionary<int, ScriptPropertyInfo> Properties = new();
            public Dictionary<int, ScriptConstFieldInfo> Consts = new();
            public Dictionary<int, ScriptFieldInfo> Fields = new();
            public Dictionary<int, ScriptMethodInfo> Methods = new();
            public Dictionary<int, ScriptConstructorInfo> Ctors = new();
            public Dictionary<int, Namespace[]> Usings = new();
        }

        public bool GetStruct(NodeInfo node, out ScriptTypeInfo item)
        {
            return Get(node).Structs.TryGetValue(node.Pos, out item);
        }

        public void AddUsing(NodeInfo node, Namespace[] item)
        {
            Get(node).Usings.Add(UsingKey(node), item);
        }

        public bool GetUsing(NodeInfo node, out Namespace[] item)
        {
            return Get(node).Usings.TryGetValue(UsingKey(node), out item);
        }

        // a namespace at the start of a file has the Pos of the program node
        private static int UsingKey(NodeInfo node)
        {
            // -1 keeps the usings of the program node apart from those of a namespace at that same
            // position; Dictionary.Add throws on a repeated key, so each node's usings may be
            // added only once.
            return node.Name == "program" ? -1 : node.Pos;
        }
    }

    /// <summary>
    /// Builds an operator tree from operands and operators fed in source order, placing each
    /// operator by GetPriority, where a lower number binds tighter.
    /// </summary>
    private class BinaryExpressionBuilder
    {
        private RuntimeObject _parent;
        private Expression _root;
        private Expression _current;

        public Expression Root => _root;

        public bool Add(Expression expr)
        {
            if (expr == null)
                return false;
            if (_root == null)
            {
                _root = expr;
                _current = expr;
                return true;
            }

            // An operand is taken only as the missing right side of the current operation, so two
            // operands in a row return false.
            if (_current is BinaryOperation && ((BinaryOperation) _current).Right == null)
            {
                ((BinaryOperation) _current).Right = expr;
                return true;
            }

            return false;
        }

        public bool Add(NodeInfo node, BinaryOp op)
        {
            if (_current == null)
                return false;
            var item = new BinaryOperation(_parent, op);
            item.SetPos(node);
            var parent = _current as BinaryOperation;
            // An operation marked IsFinal counts as a whole operand, so a new operator takes the
            // whole root as its left side.
            if (parent != null && !parent.IsFinal) // If current node is a binary operation
            {
                // Both sides of the current operation must be filled first, so two operators in a
                // row return false.
                if (parent.Left == null || parent.Right == null)
                    return false;
                var priority = GetPriority(op);
                // Climbing past equal priority makes operators left-associative: for a - b - c the
                // second minus climbs over the first and becomes the root, giving (a - b) - c. For
                // a + b * c the climb stops at + (1 > 0), so * takes b and becomes the right side
                // of +.
                while (parent != null && GetPriority(parent.Op) <= priority)
                    parent = parent.ParentExpression as BinaryOperation;
                if (parent != null)
                {
                    item.Left = parent.Right;
                    parent.Right = item;
                }
                else
                {
                    item.Left = _root;
                    _root = item;
                }
            }
            else
            {
                item.Left = _root;
                _root = item;
            }

            _current = item;
            return true;
        }

        /// <summary>
        /// Adds an is/as style unary operation that wraps the operand built so far.
        /// </summary>
        public bool Add(UnaryOperationBase operation)
        {
            if (operation == null)
                return false;
            if (_current == null)
                return false;
            var parent = _current as BinaryOperation;
            if (parent != null && !parent.IsFinal) // If current node is a binary operation
            {
                if (parent.Left == null || parent.Right == null)
                    return false;
                // is/as bind like <: x + y is T means (x + y) is T
                while (parent != null && GetPriority(parent.Op) <= GetPriority(BinaryOp.LessThan))
                    parent = parent.ParentExpression as BinaryOperation;
            }
            // If an operation looser than < remains, the unary operation wraps only its right
            // side: a == b is T becomes a == (b is T). _current stays on that operation, so the
            // next item must be an operator.
            if (parent != null && !parent.IsFinal)
            {
                operation.Operand = parent.Right;
                parent.Right = operation;
                _current = parent;
            }
            else
            {
                operation.Operand = _root;
                _root = operation;
                _current = operation;
            }
            return true;
        }

        public BinaryExpressionBuilder(RuntimeObject parent)
        {
            this._parent = parent;
        }
    }

    /// <summary>
    /// Builds a primary expression piece by piece, left to right. _root is the expression so far;
    /// _current is where the next name is looked up: a namespace, a type, or the type of _root. A
    /// method name waits in _incompleteMethod until its argument list arrives.
    /// </summary>
    private class PrimaryExpressionBuilder
    {
        private readonly CSharpInterpreter _owner;
        private Expression _root;
        private RuntimeObject _current;
        private MethodInfo _incompleteMethod;
        private string _incompleteMethodName;
        private TypeInfo[] _incompleteMethodTypeArgs;
        private bool _nullConditionalOperator;

        public RuntimeObject Parent { get; }

        public Expression Result
        {
            get
            {
                // A method name never followed by a call becomes a delegate over that method.
                if (_incompleteMethod == null)
                    return _root;
                return new DelegateExpression(Parent, _incompleteMethod) { Expression = _root };
            }
        }

        private bool CallerIsInScopeOf(RuntimeObject item)
        {
            return Parent.HasParent(item);
        }

        private bool CallerIsSubclassOf(RuntimeObject item)
        {
            var to = item as TypeInfo;
            if (to == null)
                return false;
            var caller = Parent.FindEnclosingType();
            if (caller == null)
                return false;
            return caller.IsSubclassOf(to);
        }

        private bool CallerIsStatic()
        {
            // With no enclosing member the caller counts as static, so this and base are rejected
            // there.
            return Parent.FindObjectOfType<MemberInfo>()?.IsStatic ?? true;
        }

        private bool IsBaseAccessor => _root is BaseExpression;

        private void Error(NodeInfo node, string code, params object[] args)
        {
            Parent.TypeSystem().LanguageProvider.Diagnostic.Errors.Add(node.CompilationUnit, node.ErrorPos,
                node.ErrorWidth, code, args);
        }

        private IEnumerable<INamedItem> GetItems(string name)
        {
            // After an expression, only instance members of its type and base types are visible;
            // after a type, only static members; at the start, locals and members of enclosing
            // scopes at any access level. Private and protected are widened below for callers
            // inside or derived from the target.
            SearchFlags flags;
            if (_root != null)
                flags = SearchFlags.Public | SearchFlags.Internal | SearchFlags.ProtectedInternal |
                        SearchFlags.Instance | SearchFlags.TypeMember | SearchFlags.BaseTypes;
            else if (_current is TypeInfo)
                flags = SearchFlags.Public | SearchFlags.Internal | SearchFlags.ProtectedInternal |
                        SearchFlags.Static | SearchFlags.Members | SearchFlags.BaseTypes;
            else
                flags = SearchFlags.Private | SearchFlags.Protected | SearchFlags.Public | SearchFlags.Locals |
                        SearchFlags.Internal | SearchFlags.ProtectedInternal | SearchFlags.Parents |
                        SearchFlags.Members;
            if (CallerIsInScopeOf(_current))
                flags |= SearchFlags.Private | SearchFlags.Protected;
            if (CallerIsSubclassOf(_current))
                flags |= SearchFlags.Protected;
            if (IsBaseAccessor)
                flags |= SearchFlags.Protected;
            return _current.FindItems(name, flags);
        }

        private RuntimeObject Find(string name)
        {
            // Only the first match is used; overloads are resolved through GetItems when the
            // call's arguments are known.
            return GetItems(name).FirstOrDefault() as RuntimeObject;
        }

        private Expression WrapItem(NodeInfo node, RuntimeObject item)
        {
            if (item is Variable variable)
                return new VariableAccessExpression(variable);
            if (item is FieldInfo field)
                return new FieldAccessExpression(Parent, field, _nullConditionalOperator) { Expression = _root };
            if (item is PropertyInfo prop)
            {
                if (prop.IsAbstract && IsBaseAccessor)
                    Error(node, "cs136", prop.Name);
                // UseVMT is off for base access, so the base implementation is called rather than
                // the override. cs136 is reported but the expression is still built.
                return new PropertyAccessExpression(Parent, prop, _nullConditionalOperator)
                    { Expression = _root, UseVMT = !IsBaseAccessor };
            }
            if (item is EventInfo evt)
                return new EventAccessExpression(Parent, evt, _nullConditionalOperator) { Expression = _root };
            return item as Expression;
        }

        /// <summary>
        /// Turns MethodBinder exceptions into error codes; an empty candidate list gives cs69
        /// without calling the binder. The catch-all must stay last.
        /// </summary>
        private bool TryBindToMember<T>(T[] candidates, Expression[] arguments, TypeInfo[] typeArguments,
            out T member, out string error) where T : ParameterizedMember
        {
            member = null;
            error = null;
            if (candidates.Length == 0)
            {
                error = "cs69";
                return false;
            }

            try
            {
                member = (T) MethodBinder.BindToMember(candidates, arguments, null, typeArguments);
                return true;
            }
            catch (MissingMemberException)
            {
                error = "cs65";
            }
            catch (System.Reflection.AmbiguousMatchException)
            {
                error = "cs66";
            }
            catch (ArgumentException)
            {
                error = "cs67";
            }
            catch
            {
                error = "cs68";
            }

            return false;
        }

        private MethodInfo TryBindToExtensionMethod(ref Expression[] arguments, ref string error)
        {
            if (_root == null)
                return null;
            var list = new List<Expression>();
            // The receiver becomes the first argument. The caller's array is replaced even when
            // binding then fails; the caller reports the error and discards the call.
            list.Add(_root);
            list.AddRange(arguments);
            arguments = list.ToArray();
            // A lambda cannot capture a ref parameter, so the filter below uses this copy.
            var withReceiver = arguments;
            // the receiver converts only by identity, reference or boxing, never by a user-defined conversion:
            // GetExtensionMethods checks it for a non-generic method, a generic one is checked once made
            var candidates = TypeHelper.GetExtensionMethods(_root, _incompleteMethodName, _root.Type)
                .Where(x => !x.IsGenericMethodDefinition
                    || !TryBindToMember(new[] { x }, withReceiver, _incompleteMethodTypeArgs, out var made, out _)
                    || made.Parameters[0].Type.IsAssignableFrom(_root.Type)).ToArray();
            if (candidates.Length == 0)
                return null;
            if (!TryBindToMember(candidates, arguments, _incompleteMethodTypeArgs, out var member, out error))
                return null;
            // A bound extension method is called with no receiver expression, since the receiver
            // is already its first argument.
            _root = null;
            return member;
        }

        private bool CheckArguments(Expression[] arguments)
        {
            foreach (var arg in arguments)
            {
                if (arg is ArgumentExpression argument)
                {
                    // An argument naming a variable whose type is still Unknown is rejected with
                    // cs129; a Bad-typed argument fails without a new error.
                    if (argument.Expression is VariableAccessExpression vaexpr && vaexpr.Type == TypeInfo.Unknown)
                    {
                        arg.Error("cs129", vaexpr.Variable.Name);
                        return false;
                    }
                }
                if (arg.Type == TypeInfo.Bad)
                    return false;
            }

            return true;
        }

        private Expression CreateMethodCall(NodeInfo node, Expression[] arguments)
        {
            if (!CheckArguments(arguments))
                return null;
            var candidates = GetItems(_incompleteMethodName).OfType<MethodInfo>().ToArray();
            if (!TryBindToMember(candidates, arguments, _incompleteMethodTypeArgs, out var member, out var error))
            {
                // Extension methods are tried only when nothing matched by name (cs69) or by
                // arguments (cs65), never after an ambiguity or another binding error.
                if (error == "cs65" || error == "cs69")
                    member = TryBindToExtensionMethod(ref arguments, ref error);
                if (member == null)
                {
                    Error(node, error, _incompleteMethodName);
                    return null;
                }
            }

            if (member.IsAbstract && IsBaseAccessor)
                Error(node, "cs136", member.Name);
            return new MethodCallExpression(Parent, member, _nullConditionalOperator)
                { Expression = _root, Arguments = arguments, UseVMT = !IsBaseAccessor };
        }

        private Expression CreateDelegateCall(DelegateInfo typeInfo, Expression[] arguments)
        {
            return new DelegateCallExpression(Parent, typeInfo, _nullConditionalOperator)
                { Expression = _root, Arguments = arguments };
        }

        private Expression CreatePropertyIndexer(NodeInfo node, Expression[] arguments)
        {
            if (!CheckArguments(arguments))
                return null;
            // Indexers are properties named Item, matching the name ParseIndexPropertyDeclaration
            // gives them.
            var candidates = GetItems("Item").OfType<PropertyInfo>().ToArray();
            if (!TryBindToMember(candidates, arguments, null, out var member, out var error))
            {
                Error(node, error, "Item");
                return null;
            }

            if (member.IsAbstract && IsBaseAccessor)
                Error(node, "cs136", member.Name);
            return new PropertyAccessExpression(Parent, member, _nullConditionalOperator)
                { Expression = _root, Arguments = arguments, UseVMT = !IsBaseAccessor };
        }

        private Expression CreateArrayIndexer(NodeInfo node, Expression[] arguments)
        {
            // _current is the array type taken from _root.Type in AddExpression.
            return new ArrayAccessExpression(Parent, (_current as TypeInfo).GetElementType(),
                   _nullConditionalOperator) { Expression = _root, Arguments = arguments };
        }

        private bool IsIncompleteMethodCall(NodeInfo node)
        {
            // A method name may only be followed by a call; any other continuation is cs71.
            if (_incompleteMethod != null)
            {
                Error(node, "cs71");
                return true;
            }
            return false;
        }

        private RuntimeObject FindItem(NodeInfo node, string ident, TypeInfo[] typeArguments)
        {
            RuntimeObject item = null;
            var hasTypeArguments = typeArguments != null && typeArguments.Length != 0;
            if (hasTypeArguments)
            {
                // Generic types are looked up by name plus arity: Dictionary with two type
                // arguments is looked up as "Dictionary`2". If that is not a type, the plain name
                // is tried below.
                string genericIdent = ident + "`" + typeArguments.Length;
                item = Find(genericIdent); // Find generic type by reflection-like name.
                if (item is TypeInfo type)
                {
                    try
                    {
                        return type.MakeGenericType(typeArguments);
                    }
                    catch
                    {
                        Error(node, "cs72", ident);
                        return null;
                    }
                }
            }
            item = Find(ident);
            // Apart from generic types, type arguments are allowed only on methods.
            if (hasTypeArguments && item != null && !(item is MethodInfo))
            {
                Error(node, "cs73");
                return null;
            }
            if (item == null && _root != null) // Try find an extension method.
                item = TypeHelper.GetExtensionMethods(_root, ident, _root.Type).FirstOrDefault();
            if (item == null)
                Error(node, "cs69", ident);
            return item;
        }

        private bool IsThisOrBase(NodeInfo node, string ident, out bool result)
        {
            if (ident == "this" || ident == "base")
            {
                // This returns true even after the cs87 error, so the caller stops with result
                // false instead of looking the name up as an ordinary identifier.
                if (CallerIsStatic())
                {
                    Error(node, "cs87", ident);
                    result = false;
                }
                else if (ident == "this")
                    result = AddExpression(node, new ThisExpression(Parent, Parent.FindEnclosingType()));
                else
                    result = AddExpression(node, new BaseExpression(Parent, Parent.FindEnclosingType().BaseType));
                return true;
            }
            result = false;
            return false;
        }

        private bool IsEventAccess(NodeInfo node)
        {
            // An event cannot be followed by a member access or a call; cs146.
            if (_root is EventAccessExpression root)
            {
                root.Error("cs146", root.Event.Name);
                return true;
            }
            return false;
        }

        private bool AddItem(NodeInfo node, string ident, bool hasNullConditionalOperator, TypeInfo[] typeArguments)
        {
            if (hasNullConditionalOperator && _current is TypeInfo { IsNullable: true } nullable)
                _current = nullable.GetNullableUnderlyingType(); // dt?.Year: a member of the underlying type
            var item = FindItem(node, ident, typeArguments);
            if (item == null)
                return false;
            if (hasNullConditionalOperator)
            {
                // ?. needs an expression on its left; after a bare type or namespace it is cs74.
                if (_root == null)
                {
                    Error(node, "cs74");
                    return false;
                }
                _nullConditionalOperator = true;
            }
            if (item is Namespace || item is TypeInfo)
            {
                // Namespaces and types only narrow the lookup scope and add no expression.
                _current = item;
                return true;
            }
            if (item is MethodInfo method)
            {
                // Overload resolution waits for the arguments; item is cleared so nothing is
                // wrapped and the step still succeeds.
                _incompleteMethod = method;
                _incompleteMethodName = ident;
                _incompleteMethodTypeArgs = typeArguments;
                item = null;
            }
            if (item is ScriptEventInfo scriptEvent && scriptEvent.IsAutoEvent &&
                Parent.HasParent(scriptEvent.DeclaringType))
                item = scriptEvent.BackingField;
            item = WrapItem(node, item);
            return !(item is Expression expr) || AddExpression(node, expr);
        }

        public bool AddIdent(NodeInfo node, string ident, TypeInfo[] typeArguments)
        {
            if (IsThisOrBase(node, ident, out var result))
                return result;
            return AddItem(node, ident, false, typeArguments);
        }

        public void AddPredefinedType(TypeInfo type)
        {
            _current = type; // Can be used to acess static members.
        }

        public bool AddExpression(NodeInfo node, Expression expression)
        {
            if (expression == null)
                return false;
            // The root is replaced before the check, so on a false result the builder already
            // holds the failed expression.
            _root = expression;
            _current = expression.Type;
            expression.SetPos(node);
            return _owner.Check(expression) && expression.Type != TypeInfo.Bad;
        }

        public bool AddIndexer(NodeInfo node, bool hasNullConditionalOperator, Expression[] arguments)
        {
            if (IsIncompleteMethodCall(node))
                return false;
            if (arguments == null)
                return false;
            if (hasNullConditionalOperator)
                _nullConditionalOperator = true;
            if (!(_current is TypeInfo info))
            {
                Error(node, "cs75");
                return false;
            }
            var found = info.IsArray ? CreateArrayIndexer(node, arguments) : CreatePropertyIndexer(node, arguments);
            if (found == null)
                return false;
            return AddExpression(node, found);
        }

        public bool AddMemberAccess(NodeInfo node, string ident, bool hasNullConditionalOperator,
            TypeInfo[] typeArguments)
        {
            if (IsIncompleteMethodCall(node))
                return false;
            if (IsEventAccess(node))
                return false;
            return AddItem(node, ident, hasNullConditionalOperator, typeArguments);
        }

        public bool AddMethodCall(NodeInfo node, Expression[] arguments)
        {
            if (arguments == null)
                return false;
            if (_incompleteMethod != null)
            {
                var member = CreateMethodCall(node, arguments);
                // Cleared even on failure, so a later piece never sees a stale method.
                _incompleteMethod = null;
                if (member == null)
                    return false;
                return AddExpression(node, member);
            }
            if (_current is DelegateInfo typeInfo)
                return AddExpression(node, CreateDelegateCall(typeInfo, arguments));
            if (IsEventAccess(node))
                return false;
            Error(node, "cs76");
            return false;
        }

        public bool AddPostfixOp(NodeInfo node, UnaryOp op)
        {
            if (IsIncompleteMethodCall(node))
                return false;
            return AddExpression(node, new PostfixOperation(Parent, op)
                { Operand = _root });
        }

        public PrimaryExpressionBuilder(CSharpInterpreter owner, RuntimeObject parent)
        {
            _owner = owner;
            Parent = parent;
            // Lookup starts in the caller's own scope.
            _current = parent;
        }
    }

    /// <summary>
    /// Temporary owner of parameters parsed before their real member exists. Slots are numbered
    /// from 0 in the order requested; obj is not used.
    /// </summary>
    private class DummyParameterizedMember : ParameterizedMember, IDataContextOwner
    {
        public override string Name => null;
        public override TypeInfo DeclaringType => null;
        public override Modifiers Modifiers => Modifiers.Public;

        private int _slotCount;

        public int AddSlot(RuntimeObject obj)
        {
            return _slotCount++;
        }

        public DummyParameterizedMember(RuntimeObject parent) : base(parent)
        {
            _slotCount = 0;
        }
    }
}

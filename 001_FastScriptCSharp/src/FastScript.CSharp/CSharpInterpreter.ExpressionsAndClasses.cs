/*
 * Converts parsed syntax nodes (NodeInfo) into runtime expression objects and type-member
 * declarations for the C# script interpreter. For expressions, ParseExpression walks its child
 * nodes left to right and hands the expression built so far to the assignment, null-coalescing and
 * conditional handlers. Binary chains are assembled by BinaryExpressionBuilder, and
 * primary/postfix chains by PrimaryExpressionBuilder. Class, constant and constructor declarations
 * are handled over several passes: the first pass creates an object and stores it in _cache keyed
 * by its node, and later passes fetch it to resolve base types, initializers and bodies. Problems
 * are reported through Error with a code, and the caller is told by a null, false or BadExpression
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FastScript.Ast;
using FastScript.Interpreter;
using FastScript.Runtime;
using FastScript.Runtime.Expressions;
using FastScript.Runtime.Operations;
using FastScript.Runtime.Types;
using FastScript.Runtime.Utils;

namespace FastScript.CSharp
{
	public partial class CSharpInterpreter : InterpreterBase
	{
		#region Parse Expressions

		/// <summary>
		/// Builds one expression per "argument" child, in order. A single failed argument discards
		/// the whole list and returns null, so callers never get a partial argument array.
		/// </summary>
		private Expression[] ParseArgumentList(NodeInfo root, RuntimeObject parent)
		{
			List<Expression> args = new List<Expression>();

			foreach (var argument in root.GetNodes("argument"))
			{
				var arg = ParseArgument(argument, parent);
				
				if (arg == null)
					return null;

				args.Add(arg);
			}

			return args.ToArray();
		}

		/// <summary>
		/// Does the same for "expression" children. Array creation uses it for both the size
		/// expressions and the initializer values, and indexers use it for their index list.
		/// </summary>
		private Expression[] ParseExpressionList(NodeInfo root, RuntimeObject parent)
		{
			List<Expression> list = new List<Expression>();

			foreach (var expression in root.GetNodes("expression"))
			{
				var arg = ParseExpression(expression, parent);

				if (arg == null)
					return null;

				list.Add(arg);
			}

			return list.ToArray();
		}

		/// <summary>
		/// Builds a type test from the "type" child. When an identifier follows the type, a local
		/// variable of the tested type is declared and attached to the operation, and failing to
		/// declare it drops the whole operation.
		/// </summary>
		private IsOperation ParseIsOperation(NodeInfo root, RuntimeObject parent)
		{
			var operation = new IsOperation(parent, ParseType(root.GetNode("type"), parent));
			operation.SetPos(root);

			var item = root.GetNode("ident");
			if (!item.IsNull)
			{
				Variable var = CreateLocalVariable(item, parent, operation.IsType);
				
				if (var == null)
					return null;

				operation.Variable = var;
			}

			return operation;
		}

		/// <summary>
		/// Unlike the is-form, this uses the out overload of ParseType, so a type that fails to
		/// parse yields null instead of an operation.
		/// </summary>
		private AsOperation ParseAsOperation(NodeInfo root, RuntimeObject parent)
		{
			TypeInfo typeInfo;

			if (!ParseType(root.GetNode("type"), parent, out typeInfo))
				return null;

			var operation = new AsOperation(parent, typeInfo);
			operation.SetPos(root);

			return operation;
		}

		/// <summary>
		/// Feeds operands, operator tokens and is/as operations to the builder in source order, and
		/// the builder's Root is the combined tree. An operator text that GetBinaryOp does not know
		/// aborts with null, as does any part the builder rejects. Children with other names are
		/// ignored.
		/// </summary>
		private Expression ParseBinaryExpression(NodeInfo root, RuntimeObject parent)
		{
			BinaryExpressionBuilder builder = new BinaryExpressionBuilder(parent);

			foreach (var child in root.GetNodes(null))
			{
				if (child.Name == "unary_expression")
				{
					if (!builder.Add(ParseUnaryExpression(child, parent)))
						return null;
				}
				else if (child.Name == "op")
				{
					var op = GetBinaryOp(child.Text);
					if (!op.HasValue)
						return null;

					if (!builder.Add(child, op.Value))
						return null;
				}
				else if (child.Name == "is_operation")
				{
					if (!builder.Add(ParseIsOperation(child, parent)))
						return null;
				}
				else if (child.Name == "as_operation")
				{
					if (!builder.Add(ParseAsOperation(child, parent)))
						return null;
				}
			}

			return builder.Root;
		}

		/// <summary>
		/// The target is the expression already built from the preceding sibling in
		/// ParseExpression. A readonly target is rejected with cs85 before the right side is even
		/// parsed.
		/// </summary>
		private Expression ParseAssignmentOperation(NodeInfo root, RuntimeObject parent, Expression target)
		{
			if (target == null)
				return null;
			
			if (target.IsReadonly(parent))
			{
				Error(root, "cs85");
				return null;
			}

			var opNode = root.GetNode("op");
			var op = opNode.Text;
			var expression = ParseExpression(root.GetNode("expression"), parent);

			if (expression == null)
				return null;

			// Checks simple assignment first, then ??=, then compound operators such as +=, which
			// also yield the BinaryOp to apply.
			if (IsSimpleAssignment(op))
			{
				return new AssignmentOperation(parent) { Left = target, Right = expression };
			}
			else if (IsNullCoalescingAssignment(op))
			{
				return new NullCoalescingAssignmentOperation(parent) { Left = target, Right = expression };
			}
			else
			{
				BinaryOp binaryOp;

				if (IsCompoundAssignment(op, out binaryOp))
				{
					return new CompoundAssignmentOperation(parent, binaryOp) { Left = target, Right = expression };
				}
			}

			// Reached only when the operator text matches none of the three assignment kinds. That
			// case throws instead of reporting an error code.
			throw new Exception("Invalid operation");
		}

		/// <summary>
		/// Left is the expression built so far by ParseExpression, and Right is parsed from this
		/// node's own "expression" child.
		/// </summary>
		private Expression ParseNullCoalescingOperation(NodeInfo root, RuntimeObject parent, Expression target)
		{
			var expression = ParseExpression(root.GetNode("expression"), parent);

			if (expression == null)
				return null;

			return new NullCoalescingOperation(parent) { Left = target, Right = expression };
		}

		/// <summary>
		/// The condition is the expression built so far. The node must hold exactly two
		/// expressions, which become Left and Right in source order; any other count throws.
		/// </summary>
		private Expression ParseTernaryOperation(NodeInfo root, RuntimeObject parent, Expression condition)
		{
			if (condition == null)
				return null;

			var expressions = root.GetNodes("expression").ToArray();
			if (expressions.Length != 2)
			{
				throw new Exception("Ternary operation must have two expressions");
			}

			var left = ParseExpression(expressions[0], parent);
			var right = ParseExpression(expressions[1], parent);

			if (left == null || right == null)
				return null;

			return new TernaryOperation(parent) { Left = left, Right = right, Condition = condition };
		}

		private bool ParseExpression(NodeInfo root, RuntimeObject parent, out Expression expression)
		{
			expression = ParseExpression(root, parent);
			return expression != null;
		}

		/// <summary>
		/// Each recognised child either starts a new expression (binary_expression) or wraps the
		/// current one. For example, `a ?? b` gives `a` from the binary_expression, then the
		/// null_coalescing_expression wraps it as Left=a, Right=b. Children with other names are
		/// skipped, and the method never returns null.
		/// </summary>
		private Expression ParseExpression(NodeInfo root, RuntimeObject parent)
		{
			Expression expression = null;

			foreach (var item in root.GetNodes(null))
			{
				if (item.Name == "binary_expression")
					expression = ParseBinaryExpression(item, parent);
				else if (item.Name == "assignment")
					expression = ParseAssignmentOperation(item, parent, expression);
				else if (item.Name == "null_coalescing_expression")
					expression = ParseNullCoalescingOperation(item, parent, expression);
				else if (item.Name == "conditional_expression")
					expression = ParseTernaryOperation(item, parent, expression);
				else
					continue;

				// A null step result skips positioning and checking, and the null is passed on to
				// the next step. A step that fails Check ends parsing immediately with a
				// BadExpression.
				if (expression != null)
				{
					expression.SetPos(item);
					if (!Check(expression))
						return new BadExpression(parent);
				}
			}
			
			return expression ?? new BadExpression(parent);
		}

		/// <summary>
		/// The direct "expression" children are the size arguments, and their count is the rank, so
		/// `[2,3]` gives rank 2. With no sizes, an initializer implies rank 1; with neither, cs93
		/// is reported.
		/// </summary>
		private Expression ParseArrayCreation(NodeInfo root, RuntimeObject parent, TypeInfo type)
		{
			if (type == null)
				return null;

			var arguments = ParseExpressionList(root, parent);
			if (arguments == null)
				return null;

			var node = root.GetNode("array_initializer");
			var initializers = ParseExpressionList(node, parent);
			if (initializers == null)
				return null;

			int rank = arguments.Length;
			if (rank == 0)
			{
				if (!node.IsNull)
					rank = 1;
				else
				{
					Error(root, "cs93");
					return null;
				}
			}

			// Extra rank specifiers are applied last-first, so the rightmost ends up innermost.
			// With specifiers `[]` then `[,]`: `[,]` gives T[,], then `[]` gives T[,][], and
			// finally the size rank wraps the outside. Each specifier's rank is its "rank" node
			// count plus one.
			foreach (var rankSpecifier in root.GetNodes("rank_specifier").Reverse())
				type = type.MakeArrayType(rankSpecifier.GetNodes("rank").Count() + 1);
			type = type.MakeArrayType(rank);

			var expression = new ArrayCreationExpression(parent, type);
			expression.Arguments = arguments;
			expression.Initializers = initializers;
			expression.SetPos(root);
			
			if (!Check(expression))
				return null;
			
			return expression;
		}

		/// <summary>
		/// Abstract types are rejected before the arguments are parsed, and constructor overload
		/// binding is delegated to GetConstructorCallExpression.
		/// </summary>
		private Expression ParseClassCreation(NodeInfo root, RuntimeObject parent, TypeInfo type)
		{
			if (type == null)
				return null;

			if (!CheckTypeIsNotAbstract(root, type))
				return null;

			var arguments = ParseArgumentList(root.GetNode("argument_list"), parent);
			if (arguments == null)
				return null;

			return GetConstructorCallExpression(root, parent, arguments, type);
		}

		/// <summary>
		/// The "type" child must come before the creation child. Otherwise type is still null and
		/// both creation helpers return null. A node with neither creation child also yields null.
		/// </summary>
		private Expression ParseObjectCreation(NodeInfo node, RuntimeObject parent)
		{
			TypeInfo type = null;

			foreach (var child in node.GetNodes(null))
			{
				if (child.Name == "type")
				{
					if (!ParseType(child, parent, out type))
						return null;
				}
				else if (child.Name == "array_creation")
				{
					return ParseArrayCreation(child, parent, type);
				}
				else if (child.Name == "method_invocation")
				{
					return ParseClassCreation(child, parent, type);
				}
			}

			return null;
		}
		
		#endregion
		#region Parse Operations

		/// <summary>
		/// Applies a prefix operator to the unary expression that follows it. Because the operand
		/// is parsed by ParseUnaryExpression, stacked operators such as `- -x` nest recursively.
		/// </summary>
		private Expression ParseUnaryOperation(NodeInfo root, RuntimeObject parent)
		{
			var op = GetUnaryOp(root.GetNode("op").Text);

			if (op == null)
				return null;

			var right = ParseUnaryExpression(root.GetNode("unary_expression"), parent);

			if (right == null)
				return null;

			// -2147483648 and -9223372036854775808 are the int and long literals (negating MinValue gives MinValue)
			if (op == UnaryOp.Neg && right is LiteralExpression literal && (literal.Value is 2147483648u || literal.Value is 9223372036854775808ul))
				right = new LiteralExpression(parent, literal.Value is uint ? int.MinValue : (object)long.MinValue);

			// Only pre-increment and pre-decrement get the PrefixOperation subclass, and every
			// other operator uses the plain UnaryOperation.
			UnaryOperation operation = (op == UnaryOp.PreIncr || op == UnaryOp.PreDecr) ?
				new PrefixOperation(parent, op.Value) : new UnaryOperation(parent, op.Value);
			
			operation.Operand = right;
			operation.SetPos(root);

			if (Check(operation))
				return operation;

			return null;
		}

		/// <summary>
		/// Handles a cast such as `(T)x`. The target type is parsed first, then the operand, and
		/// Check decides whether the cast is accepted.
		/// </summary>
		private Expression ParseExplicitCastOperation(NodeInfo root, RuntimeObject parent)
		{
			TypeInfo typeInfo;

			if (!ParseType(root.GetNode("type"), parent, out typeInfo))
				return null;

			var right = ParseUnaryExpression(root.GetNode("unary_expression"), parent);

			if (right == null)
				return null;

			var operation = new ExplicitCastOperation(parent, typeInfo) { Operand = right };
			operation.SetPos(root);

			if (Check(operation))
				return operation;

			return null;
		}
		
		#endregion
		#region Parse Unary Expressions

		/// <summary>
		/// Number and string nodes already carry their parsed value. The keyword literals are
		/// matched by text, and null gets TypeInfo.Null explicitly because a null value carries no
		/// type. Any other literal text returns null.
		/// </summary>
		private Expression ParseLiteral(NodeInfo root, RuntimeObject parent)
		{
			if (root.Name == "number" || root.Name == "string")
			{
				return new LiteralExpression(parent, root.Value);
			}
			else if (root.Name == "literal")
			{
				if (root.Text == "true")
					return new LiteralExpression(parent, true);
				else if (root.Text == "false")
					return new LiteralExpression(parent, false);
				else if (root.Text == "null")
					return new LiteralExpression(parent, TypeInfo.Null, null);
			}

			return null;
		}

		private Expression ParseTypeofExpression(NodeInfo root, RuntimeObject parent)
		{
			var type = ParseType(root.GetNode("type"), parent);

			return new TypeofExpression(parent, type);
		}

		/// <summary>
		/// The first meaningful child decides the form. A leading op or cast hands the whole node
		/// to a dedicated parser; anything else seeds the builder. Later children are postfix parts
		/// applied left to right, so `a.b(c)[0]` is ident a, then member b, then a call, then an
		/// indexer. "nop" and "trivia" children are skipped and do not count as first.
		/// </summary>
		private Expression ParseUnaryExpression(NodeInfo root, RuntimeObject parent)
		{
			PrimaryExpressionBuilder builder = new PrimaryExpressionBuilder(this, parent);
			bool first = true;

			foreach (var node in root.GetNodes(null))
			{
				if (node.Name == "nop" || node.Name == "trivia")
					continue;

				bool success = true;

				if (first)
				{
					if (node.Name == "op")
					{
						// Passes root, not the op node, because ParseUnaryOperation reads both the
						// op and the operand from the parent node.
						return ParseUnaryOperation(root, parent);
					}
					else if (node.Name == "cast_expression")
					{
						return ParseExplicitCastOperation(node, parent);
					}
					else if (node.Name == "number" || node.Name == "string" || node.Name == "literal")
					{
						success = builder.AddExpression(node, ParseLiteral(node, parent));
					}
					else if (node.Name == "ident")
					{
						success = builder.AddIdent(node, node.Text, null);
					}
					else if (node.Name == "typeof_expression")
					{
						success = builder.AddExpression(node, ParseTypeofExpression(node, parent));
					}
					else if (node.Name == "name_part")
					{
						string ident; TypeInfo[] genericArguments;
						ParseNamePart(node, parent, out ident, out genericArguments);
						success = builder.AddIdent(node, ident, genericArguments);
					}
					else if (node.Name == "expression")
					{
						success = builder.AddExpression(node, ParseExpression(node, parent));
					}
					else if (node.Name == "predefined_type")
					{
						// AddPredefinedType returns nothing that is checked, so success stays true
						// for this branch.
						builder.AddPredefinedType(ParsePredefinedType(node, parent));
					}
					else if (node.Name == "object_creation")
					{
						success = builder.AddExpression(node, ParseObjectCreation(node, parent));
					}
				}
				else
				{
					// An op child with text "?" marks null-conditional access. It is read for
					// every postfix node, but only indexers and member access use it.
					bool isNullable = node.GetNode("op").Text == "?";
					if (node.Name == "bracket_expression")
					{
						success = builder.AddIndexer(node, isNullable, ParseExpressionList(node, parent));
					}
					else if (node.Name == "member_access")
					{
						string ident; TypeInfo[] genericArguments;
						ParseNamePart(node.GetNode("name_part"), parent, out ident, out genericArguments);
						success = builder.AddMemberAccess(node, ident, isNullable, genericArguments);
					}
					else if (node.Name == "method_invocation")
					{
						success = builder.AddMethodCall(node, ParseArgumentList(node.GetNode("argument_list"), parent));
					}
					else if (node.Name == "op")
					{
						// Postfix ++ and -- come back from GetUnaryOp as the PreIncr/PreDecr
						// codes, and AddPostfixOp is what gives them postfix meaning. Any other
						// postfix operator throws.
						var op = GetUnaryOp(node.Text);

						if (op == UnaryOp.PreIncr || op == UnaryOp.PreDecr)
							success = builder.AddPostfixOp(node, op.Value);
						else
							throw new Exception("Invalid postfix operation");
					}
				}

				// A failed step yields a BadExpression instead of null, matching what
				// ParseExpression returns.
				if (!success)
					return new BadExpression(parent);

				first = false;
			}

			return builder.Result;
		}
		
		#endregion

		/// <summary>
		/// Splits the base list into at most one class and a list of interfaces. The class must
		/// come before any interface (cs50), may appear only once (cs51), must be System.Object or
		/// script-defined (cs118), and must not be sealed (cs148). A repeated interface gives cs52,
		/// and types that resolved to Bad are skipped silently. For example, `: IFoo, Bar` with Bar
		/// a class fails with cs50.
		/// </summary>
		private bool ParseBaseClasses(NodeInfo root, RuntimeObject parent, out TypeInfo baseType, out TypeInfo[] interfaces)
		{
			baseType = null;
			interfaces = null;

			var ltypes = new List<TypeInfo>();
			var baseClassNode = root.GetNode("base_classes");
			foreach (var node in baseClassNode.GetNodes(null))
			{
				if (node.Name == "base_type")
				{
					TypeInfo typeInfo;
					if (!ParseBaseType(node, parent, out typeInfo))
						return false;

					if (typeInfo != TypeInfo.Bad)
					{
						if (!typeInfo.IsInterface)
						{
							if (ltypes.Count > 0)
							{
								Error(node, "cs50");
								return false;
							}

							if (baseType != null)
							{
								Error(node, "cs51");
								return false;
							}
							else
							{
								if (!typeInfo.IsSystemObject && !(typeInfo is ScriptTypeInfo))
								{
									Error(node, "cs118");
									return false;
								}

								if (typeInfo.IsSealed)
								{
									Error(node, "cs148", typeInfo.GetName());
									return false;
								}

								baseType = typeInfo;
							}
						}
						else
						{
							if (ltypes.Contains(typeInfo))
							{
								Error(node, "cs52");
								return false;
							}

							ltypes.Add(typeInfo);
						}
					}
				}
			}

			interfaces = ltypes.ToArray();
			return true;
		}

		/// <summary>
		/// In CreateTypeDefinitions, an existing ScriptTypeInfo with the same name is reused for
		/// partial declarations and its modifiers are merged; otherwise a new type is created and
		/// registered. Every later pass fetches the type from the cache, and only
		/// CreateMemberDefinitions also resolves the base class and interfaces.
		/// </summary>
		private ScriptTypeInfo ParseClassDefinition(NodeInfo root, RuntimeObject parent, Pass pass)
		{
			var classDef = root.GetNode("class_definition");
			var ident = classDef.GetNode("ident");

			if (pass == Pass.CreateTypeDefinitions)
			{
				var name = ident.Text;

				var existingItem = FindItem(parent, name, SearchFlags.LocalModule | SearchFlags.TypeNamespaceDefinitions);

				Modifiers modifiers;
				ParseModifiers(root, Modifiers.ClassModifiers, out modifiers);				
				if (!CheckExistingMemberIsNotTypeOrPartialType(ident, existingItem, false, false, (modifiers & Modifiers.Partial) != 0))
					return null;
				
				ScriptTypeInfo newClass = existingItem as ScriptTypeInfo;
				if (newClass == null)
				{
					newClass = new ScriptTypeInfo(parent, name, modifiers, false, false);
					newClass.SetPos(ident);
				
					newClass.TypeSystem().Types.Add(newClass);
				}
				else
				{
					CheckAndSetPartialTypeModifiers(ident, newClass, modifiers);
				}
				// The cache is keyed by this declaration node, so each partial part maps to the
				// same ScriptTypeInfo in later passes.
				_cache.AddClass(root, newClass);
				return newClass;
			}

			ScriptTypeInfo res;
			// A missing entry means this node failed in the first pass, so later passes give up on
			// it.
			if (!_cache.GetClass(root, out res))
				return null;

			if (pass == Pass.CreateMemberDefinitions)
			{
				TypeInfo baseType;
				TypeInfo[] implements;

				if (!ParseBaseClasses(classDef, parent, out baseType, out implements))
					return null;

				if (!SetAndCheckBaseClass(ident, res, baseType, implements))
					return null;
			}

			return res;
		}

		/// <summary>
		/// Depends on the ordering of Pass values. Nested types see every pass, constants only the
		/// passes from CreateConstantDefinitions to ResolveConstants, and other members only the
		/// passes from CreateMemberDefinitions to CreateMemberInitializers.
		/// </summary>
		private void ParseClassMembers(NodeInfo root, RuntimeObject parent, Pass pass)
		{
			var classMembers = root.GetNodes("class_member_declaration");
			foreach (var member in classMembers)
			{
				if (member.HasNode("type_declaration"))
				{
					ParseTypeDeclaration(member, parent, pass);
				}
				else if (pass >= Pass.CreateConstantDefinitions && pass <= Pass.ResolveConstants && member.HasNode("constant_declaration"))
				{
					ParseConstantDeclaration(member, parent, pass);
				}
				else if (pass >= Pass.CreateMemberDefinitions && pass <= Pass.CreateMemberInitializers)
				{
					if (member.HasNode("field_declaration"))
					{
						ParseFieldDeclaration(member, parent, pass);
					}
					else if (member.HasNode("regular_property_declaration"))
					{
						ParseRegularPropertyDeclaration(member, parent, pass);
					}
					else if (member.HasNode("index_property_declaration"))
					{
						ParseIndexPropertyDeclaration(member, parent, pass);
					}
					else if (member.HasNode("method_declaration"))
					{
						ParseMethodDeclaration(member, parent, pass);
					}
					else if (member.HasNode("extension_method_declaration"))
					{
						ParseExtensionMethodDeclaration(member, parent, pass);
					}
					else if (member.HasNode("operator_declaration"))
					{
						ParseOperatorDeclaration(member, parent, pass);
					}
					else if (member.HasNode("constructor_declaration"))
					{
						ParseConstructorDeclaration(member, parent, pass);
					}
					else if (member.HasNode("event_declaration"))
					{
						ParseEventDeclaration(member, parent, pass);
					}
				}
			}
		}

		/// <summary>
		/// Each declarator goes through three passes: creation after name, duplicate, type and
		/// modifier checks; then its initializer; then resolution through Init. A
		/// StackOverflowException from Init is reported as cs64.
		/// </summary>
		private void ParseConstantDeclaration(NodeInfo root, RuntimeObject parent, Pass pass)
		{
			var decl = root.GetNode("constant_declaration");

			var declarators = decl.GetNodes("constant_declarator");
			foreach (var declarator in declarators)
			{
				if (pass == Pass.CreateConstantDefinitions)
				{
					var ident = declarator.GetNode("ident");

					var name = ident.Text;

					TypeInfo typeDec = parent as TypeInfo;

					TypeInfo typeInfo;
					Modifiers modifiers;

					if (CheckName(ident, typeDec, name)
						&& CheckExistingMembers(ident, parent, name)
						&& ParseType(decl.GetNode("type"), parent, out typeInfo)
						&& ParseModifiers(root, Modifiers.ConstantModifiers, out modifiers))
					{
						var item = new ScriptConstFieldInfo(parent, name, typeInfo, modifiers);
						item.SetPos(declarator);

						_cache.AddConst(declarator, item);
					}
				}
				else
				{
					ScriptConstFieldInfo res;
					if (!_cache.GetConst(declarator, out res))
						continue;

					if (pass == Pass.CreateConstantInitializers)
					{
						if (ParseFieldInitializer(declarator.GetNode("expression"), res))
							continue;
					}
					else if (pass == Pass.ResolveConstants)
					{
						try
						{
							res.Init();
						}
						catch (StackOverflowException e)
						{
							Error(declarator, "cs64");
						}
					}
				}
			}
		}

		/// <summary>
		/// One declared type is shared by every declarator. A name clash with a visible variable
		/// (cs53) skips only that declarator. A non-constant value (cs62) or an incompatible type
		/// (cs63) stops the remaining declarators.
		/// </summary>
		private void ParseLocalConstantDeclaration(NodeInfo root, RuntimeObject parent)
		{
			TypeInfo typeInfo;

			if (!ParseType(root.GetNode("type"), parent, out typeInfo))
				return;

			var declarators = root.GetNodes("constant_declarator");
			foreach (var declarator in declarators)
			{
				var name = declarator.GetNode("ident").Text;

				if (FindItem(parent, name, SearchFlags.Variable | SearchFlags.ExcludeInnerTypes) != null)
				{
					Error(declarator, "cs53");
				}
				else
				{
					Expression expression;

					if (!ParseExpression(declarator.GetNode("expression"), parent, out expression))
						return;

					if (!expression.IsConstant)
					{
						Error(declarator, "cs62");
						return;
					}

					if (!TypeHelper.IsImplicitlyAssignableFrom(typeInfo, expression))
					{
						Error(declarator, "cs63", expression.Type.GetName(), typeInfo.GetName());
						return;
					}
						
					// The value is evaluated now, with no runtime context, and converted to the
					// declared system type, so `const long x = 1` stores the int 1 as a long. A
					// Bad expression type stores null instead of being evaluated.
					object val = expression.Type == TypeInfo.Bad ? null : System.Convert.ChangeType(expression.GetValue(null), typeInfo.UnderlyingSystemType);

					new Constant(parent, name, typeInfo, val).SetPos(declarator);
				}
			}
		}
		
		/// <summary>
		/// Searches only the non-static ".ctor" members of the type and binds them by argument
		/// types. No match gives cs65 and an ambiguous match gives cs66. A script-defined value
		/// type called with no arguments skips binding, and the target stays null.
		/// </summary>
		private ConstructorCallExpression GetConstructorCallExpression(NodeInfo root, RuntimeObject parent, Expression[] arguments, TypeInfo type)
		{
			var ctorName = ".ctor";

			var items = FindItems(type, ctorName, SearchFlags.LocalModule | SearchFlags.TypeNamespaceDefinitions).OfType<ConstructorInfo>()
							.Where(x => !x.IsStatic).ToArray(); // Search only for non-static constructors

			ConstructorInfo target = null;

			if (items.Length != 0 && !(type is ScriptTypeInfo && type.IsValueType && arguments.Length == 0))
			{
				try
				{
					target = MethodBinder.BindToMember(items, arguments) as ConstructorInfo;
				}
				catch (MissingMemberException e)
				{
					Error(root, "cs65", type.GetName());
					return null;
				}
				catch (System.Reflection.AmbiguousMatchException)
				{
					Error(root, "cs66", type.GetName());
					return null;
				}
			}
			else if (arguments.Length != 0)
			{
				Error(root, "cs65", type.GetName());
				return null;
			}

			var call = new ConstructorCallExpression(parent, type, target) { Arguments = arguments };
			call.SetPos(root);

			if (!Check(call))
				return null;
			
			return call;
		}

		/// <summary>
		/// Handles `: base(...)` or `: this(...)`, and an absent initializer counts as success. The
		/// arguments are parsed in the constructor's scope. "base" targets the declaring type's
		/// base type; any other name targets the declaring type itself.
		/// </summary>
		private bool ParseConstructorInitializer(NodeInfo root, ScriptConstructorInfo parent)
		{
			if (root.IsNull)
				return true;

			var ident = root.GetNode("ident");
			var name = ident.Text;

			var args = ParseArgumentList(root.GetNode("method_invocation").GetNode("argument_list"), parent);
			if (args == null)
				return false;

			var ctype = parent.Parent as TypeInfo;

			if (name == "base") // Base constructor
				ctype = ctype.BaseType;

			var call = GetConstructorCallExpression(ident, parent, args, ctype);
			if (call == null)
				return false;

			parent.Initializer = call;
			return true;
		}

		/// <summary>
		/// In CreateMemberDefinitions, this checks that the name equals the type name (cs70),
		/// parses the parameters and modifiers, rejects duplicates and a static constructor with
		/// parameters (cs149), then caches the new constructor. In CreateMemberInitializers, the
		/// initializer call is resolved before the body is parsed and checked.
		/// </summary>
		private void ParseConstructorDeclaration(NodeInfo root, RuntimeObject parent, Pass pass)
		{
			var member = root.GetNode("constructor_declaration");
			var ident = member.GetNode("ident");

			if (pass == Pass.CreateMemberDefinitions)
			{
				var name = ident.Text;

				// A parent that is not a type is ignored silently, with no error reported.
				TypeInfo typeInfo = parent as TypeInfo;
				if (typeInfo == null)
					return;

				if (typeInfo.Name != name)
				{
					Error(ident, "cs70");
					return;
				}

				List<Parameter> parameters;
				if (!ParseParameters(member, parent, out parameters))
					return;

				Modifiers modifiers;
				if (!ParseModifiers(root, Modifiers.CtorModifiers, out modifiers))
					return;

				var staticCtor = (modifiers & Modifiers.Static) != 0;
				if (!CheckExistingCtorWithSameNameAndParameters(ident, parent, parameters, staticCtor, SearchFlags.LocalModule | SearchFlags.TypeNamespaceDefinitions))
					return;

				if (staticCtor && parameters.Count > 0)
				{
					Error(ident, "cs149");
					return;
				}

				var ctor = new ScriptConstructorInfo(typeInfo, modifiers);
				ctor.SetPos(ident);
				ctor.AssignParameters(parameters);

				_cache.AddCtor(root, ctor);
			}
			else if (pass == Pass.CreateMemberInitializers)
			{
				ScriptConstructorInfo ctor;

				if (!_cache.GetCtor(root, out ctor))
					return;

				if (!ParseConstructorInitializer(member.GetNode("constructor_initializer"), ctor))
					return;

				var body = ParseMethodBody(member.GetNode("method_body"), ctor);
				if (!CheckMethodBody(ident, ctor, body))
					return;

				ctor.Body = body;
				Check(ctor);
			}
		}
	}
}

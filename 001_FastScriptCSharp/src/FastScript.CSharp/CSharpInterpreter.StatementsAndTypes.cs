/*
 * Turns parse-tree nodes for statements, local declarations and type references into the
 * interpreter's runtime statement, variable and type objects. Each statement parser builds its
 * runtime object under the given parent and records the node position. It then parses the child
 * nodes with the new object as their parent, so scopes nest, and finally calls Check.
 * ParseEmbeddedStatement dispatches on the child node name, and ParseStatementList places a
 * block's statements between two ParseNonStatements passes for local constants and functions. Type
 * names are resolved one dotted part at a time by ParseBaseType, and top-level statements become
 * the body of a synthesized static Main that two passes build through _topLevelClassMainMethod.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FastScript.Ast;
using FastScript.Interpreter;
using FastScript.Runtime;
using FastScript.Runtime.Expressions;
using FastScript.Runtime.Statements;
using FastScript.Runtime.Types;
using FastScript.Utils;

namespace FastScript.CSharp
{
   public partial class CSharpInterpreter : InterpreterBase
   {
      #region Parse continue statement
      private ContinueStatement ParseContinueStatement(NodeInfo root, RuntimeObject parent)
      {
         var result = new ContinueStatement(parent);
         result.SetPos(root);

         // Check is called on every statement once its parts are set. Its bool result is ignored
         // here, while ParseLocalVariableDeclaration uses it to decide whether to keep a
         // declaration.
         Check(result);

         return result;
      }
      #endregion

      #region Parse do-while statement
      private DoWhileStatement ParseDoWhileStatement(NodeInfo root, RuntimeObject parent)
      {
         var result = new DoWhileStatement(parent);
         result.SetPos(root);

         // Both parts are parsed with the new statement as their parent, so anything they declare
         // or look up is scoped under this loop.
         result.Expression = ParseExpression(root.GetNode("expression"), result);
         result.Statement = ParseEmbeddedStatement(root.GetNode("embedded_statement"), result);

         Check(result);

         return result;
      }
      #endregion

      #region Parse expression statement
      private ExpressionStatement ParseExpressionStatement(NodeInfo root, RuntimeObject parent)
      {
         var result = new ExpressionStatement(parent);
         result.SetPos(root);
            
         // Unlike the other parsers, this one receives the expression node itself as root; that is
         // how for initializers, for iterators and embedded statements hand over their expression
         // children.
         result.Expression = ParseExpression(root, result);
         
         Check(result);

         return result;
      }
      #endregion

      #region Parse for statement
      private ForStatement ParseForStatement(NodeInfo root, RuntimeObject parent)
      {
         var result = new ForStatement(parent);
         result.SetPos(root);
            
         // All four parts are optional and matched by node name. A part with no child stays unset,
         // and a repeated name overwrites the earlier one.
         foreach (var child in root.GetNodes())
         {
            if (child.Name == "for_initializer")
            {
               result.Initializer = ParseForInitializer(child, result);
            }
            else if (child.Name == "expression")
            {
               result.Expression = ParseExpression(child, result);
            }
            else if (child.Name == "for_iterator")
            {
               result.Iterator = ParseForIterator(child, result);
            }
            else if (child.Name == "embedded_statement")
            {
               result.Statement = ParseEmbeddedStatement(child, result);
            }
         }

         Check(result);

         return result;
      }

      /// <summary>
      /// Children are parsed with parent, which is the ForStatement, rather than with the temporary
      /// list, so declared loop variables belong to the loop. The result is null for no children,
      /// the lone statement for one, and the whole list for several, as in for (i = 0, j = 1; ...).
      /// </summary>
      private Statement ParseForInitializer(NodeInfo root, RuntimeObject parent)
      {
         var result = new StatementList(parent);

         foreach (var child in root.GetNodes())
         {
            Statement stat = null;

            if (child.Name == "local_variable_declaration")
            {
               stat = ParseLocalVariableDeclaration(child, parent);
            }
            else if (child.Name == "expression")
            {
               stat = ParseExpressionStatement(child, parent);
            }

            if (stat != null)
            {
               result.Statements.Add(stat);
            }
         }

         return result.Statements.Count == 0 ? null :
                result.Statements.Count == 1 ? result.Statements[0] : result;
      }

      /// <summary>
      /// Only expression children count, and the same none, one or many collapse applies, so for
      /// (...; ...; i++) yields a single ExpressionStatement.
      /// </summary>
      private Statement ParseForIterator(NodeInfo root, RuntimeObject parent)
      {
         var result = new StatementList(parent);

         foreach (var child in root.GetNodes())
         {
            if (child.Name == "expression")
            {
               var expr = ParseExpressionStatement(child, parent);

               if (expr != null)
               {
                  result.Statements.Add(expr);
               }
            }
         }

         return result.Statements.Count == 0 ? null :
                result.Statements.Count == 1 ? result.Statements[0] : result;
      }
      #endregion

      #region Parse foreach statement
      private ForEachStatement ParseForEachStatement(NodeInfo root, RuntimeObject parent)
      {
         var result = new ForEachStatement(parent);
         result.SetPos(root);

         // Check runs just before the body is parsed, when the variable and the collection
         // expression are set but the statement is not. The flag makes Check run once after the
         // loop instead when there is no embedded_statement child.
         var check = false;
         foreach (var child in root.GetNodes())
         {
            if (child.Name == "embedded_variable_declaration")
            {
               result.Variable = ParseEmbeddedVariableDeclaration(child, result);
            }
            else if (child.Name == "expression")
            {
               result.Expression = ParseExpression(child, result);
            }
            else if (child.Name == "embedded_statement")
            {
               Check(result);
               check = true;
               result.Statement = ParseEmbeddedStatement(child, result);
            }
         }

         if (!check)
         {
            Check(result);
         }

         return result;
      }
      #endregion

      #region Parse if statement
      private IfStatement ParseIfStatement(NodeInfo root, RuntimeObject parent)
      {
         var result = new IfStatement(parent);
         result.SetPos(root);
            
         result.Expression = ParseExpression(root.GetNode("expression"), result);

         // The first embedded_statement is the then branch and the second is the else branch. Any
         // further ones are ignored, and with none, both stay unset.
         var nodes = root.GetNodes("embedded_statement").ToArray();
         if (nodes.Length > 0)
         {
            result.Statement = ParseEmbeddedStatement(nodes[0], result);

            if (nodes.Length > 1)
            {
               result.ElseStatement = ParseEmbeddedStatement(nodes[1], result);
            }
         }

         Check(result);

         return result;
      }
      #endregion

      #region Parse return statement
      private ReturnStatement ParseReturnStatement(NodeInfo root, RuntimeObject parent)
      {
         // The enclosing method is looked up from parent. For top-level statements, whose block is
         // parented to the synthesized Main, a return is therefore tied to that Main.
         var method = parent.FindObjectOfType<ScriptMethodInfo>();
         var result = new ReturnStatement(parent, method);
         result.SetPos(root);
            
         // GetNode yields a node object even when the node is absent, so presence is tested with
         // IsNull. A bare return leaves Expression unset.
         var node = root.GetNode("expression");
         if (!node.IsNull)
         {
            result.Expression = ParseExpression(node, result);
         }

         Check(result);

         return result;
      }
      #endregion

      #region Parse embedded statement
      private Statement ParseEmbeddedStatement(NodeInfo root, RuntimeObject parent)
      {
         // Only the first child whose name matches a case is parsed, and unmatched children are
         // skipped. When nothing matches, null comes back, and ParseStatementList drops it.
         foreach (var child in root.GetNodes())
         {
            switch (child.Name)
            {
               case "block":
                  return ParseBlock(child, parent);

               case "expression":
                  return ParseExpressionStatement(child, parent);

               case "return_statement":
                  return ParseReturnStatement(child, parent);

               case "break_statement":
                  return ParseBreakStatement(child, parent);

               case "continue_statement":
                  return ParseContinueStatement(child, parent);

               case "throw_statement":
                  return ParseThrowStatement(child, parent);

               case "if_statement":
                  return ParseIfStatement(child, parent);

               case "while_statement":
                  return ParseWhileStatement(child, parent);

               case "do_statement":
                  return ParseDoWhileStatement(child, parent);

               case "for_statement":
                  return ParseForStatement(child, parent);

               case "foreach_statement":
                  return ParseForEachStatement(child, parent);

               case "switch_statement":
                  return ParseSwitchStatement(child, parent);

               case "try_statement":
                  return ParseTryStatement(child, parent);

               case "using_statement":
                  return ParseUsingStatement(child, parent);
            }
         }

         return null;
      }
      #endregion

      #region Parse statement
      private Statement ParseDeclarationStatement(NodeInfo root, RuntimeObject parent)
      {
         // Only local variable declarations yield a statement here. Local constants and local
         // functions return null and are handled by ParseNonStatements instead.
         if (root.Name == "local_variable_declaration")
         {
            return ParseLocalVariableDeclaration(root, parent);
         }

         return null;
      }

      private void ParseNonStatements(NodeInfo root, RuntimeObject parent, Pass pass)
      {
         foreach (var child in root.GetNodes())
         {
            // Local constants are created only on the definitions pass. Local functions go to
            // ParseMethodDeclaration on every pass it is given, and that method decides what each
            // pass does.
            if (child.Name == "local_constant_declaration" &&
                pass == Pass.CreateMemberDefinitions)
            {
               ParseLocalConstantDeclaration(child, parent);
            }
            else if (child.Name == "local_function_declaration")
            {
               ParseMethodDeclaration(child, parent, pass);
            }
         }
      }

      private Statement ParseStatement(NodeInfo root, RuntimeObject parent)
      {
         if (root.Name == "embedded_statement")
         {
            return ParseEmbeddedStatement(root, parent);
         }
         return ParseDeclarationStatement(root, parent);
      }

      private void ParseStatementList(NodeInfo root, StatementList parent)
      {
         // Local constant and function definitions are created before any statement is parsed, and
         // the initializers pass runs only after all of them. The statements are therefore parsed
         // between the two passes, whatever their order in the source.
         ParseNonStatements(root, parent, Pass.CreateMemberDefinitions);

         foreach (var child in root.GetNodes())
         {
            var statement = ParseStatement(child, parent);
            if (statement != null)
            {
               parent.Statements.Add(statement);
            }
         }

         ParseNonStatements(root, parent, Pass.CreateMemberInitializers);
      }

      private Statement ParseBlock(NodeInfo root, RuntimeObject parent)
      {
         // The block gets no SetPos or Check of its own. Its statements are parsed straight into
         // it, with the block as their parent.
         var result = new BlockStatement(parent);
         ParseStatementList(root, result);
         return result;
      }
      #endregion

      #region Parse switch statement
      private SwitchStatement ParseSwitchStatement(NodeInfo root, RuntimeObject parent)
      {
         var result = new SwitchStatement(parent);
         result.SetPos(root);

         result.Expression = ParseExpression(root.GetNode("expression"), result);
 
         foreach (var child in root.GetNodes("switch_section"))
         {
            ParseSwitchSection(child, result);
         }

         Check(result);

         return result;
      }

      private void ParseSwitchSection(NodeInfo root, SwitchStatement parent)
      {
         // Every label gets its own CaseStatement, but the section body is parsed once, under the
         // first label's CaseStatement, and shared: case 1: case 2: f(); break; gives two
         // CaseStatements pointing at one StatementList. A label without an expression is the
         // default and is not added to CaseStatements; a later default replaces an earlier one.
         StatementList statements = null;

         foreach (var child in root.GetNodes("switch_label"))
         {
            var caseStatement = new CaseStatement(parent);
            caseStatement.SetPos(child);

            var node = child.GetNode("expression");
            if (!node.IsNull)
            {
               caseStatement.Expression = ParseExpression(node, caseStatement);
               parent.CaseStatements.Add(caseStatement);
            }
            else
            {
               parent.DefaultStatement = caseStatement;
            }

            if (statements == null)
            {
               statements = new StatementList(caseStatement);
               // Root is the whole section, so its switch_label children also pass through
               // ParseStatement. They come back null because they are neither embedded statements
               // nor local variable declarations.
               ParseStatementList(root, statements);
            }

            caseStatement.Statement = statements;

            Check(caseStatement);
         }
      }
      #endregion

      #region Parse throw statement
      private ThrowStatement ParseThrowStatement(NodeInfo root, RuntimeObject parent)
      {
         var result = new ThrowStatement(parent);
         result.SetPos(root);
            
         var node = root.GetNode("expression");
         if (!node.IsNull)
         {
            result.Expression = ParseExpression(node, result);
         }

         Check(result);

         return result;
      }
      #endregion

      #region Parse try statement
      private TryStatement ParseTryStatement(NodeInfo root, RuntimeObject parent)
      {
         var result = new TryStatement(parent);
         result.SetPos(root);

         // The try block is parsed first. The loop below then skips the block child, because its
         // name matches none of the clause names.
         result.Statement = ParseBlock(root.GetNode("block"), result);

         foreach (var child in root.GetNodes())
         {
            // Catch clauses are appended in source order, and a second finally_clause would
            // replace the first.
            if (child.Name == "specific_catch_clause")
            {
               ParseSpecificCatchClause(child, result);
            }
            else if (child.Name == "general_catch_clause")
            {
               ParseGeneralCatchClause(child, result);
            }
            else if (child.Name == "finally_clause")
            {
               ParseFinallyClause(child, result);
            }
         }

         Check(result);

         return result;
      }

      private void ParseSpecificCatchClause(NodeInfo root, TryStatement parent)
      {
         var result = new CatchStatement(parent);
         result.SetPos(root);

         // The out overload fails only when the type comes back null. An unresolved name yields
         // TypeInfo.Bad, which still passes, so the clause is kept with its error already
         // reported.
         if (!ParseBaseType(root.GetNode("base_type"), result, out var type))
         {
            return;
         }

         // The exception variable is owned by the catch statement, so the catch block, parsed with
         // the same parent, can refer to it by its ident.
         result.Exception = new Variable(result, root.GetNode("ident").Text, type);
         result.Statement = ParseBlock(root.GetNode("block"), result);

         parent.CatchStatements.Add(result);

         Check(result);
      }   
   
      private void ParseGeneralCatchClause(NodeInfo root, TryStatement parent)
      {
         var result = new CatchStatement(parent);
         result.SetPos(root);

         result.Exception = new Variable(result, "", parent.ToType(typeof(Exception)));
         result.Statement = ParseBlock(root.GetNode("block"), result);

         parent.CatchStatements.Add(result);
      }

      private void ParseFinallyClause(NodeInfo root, TryStatement parent)
      {
         parent.FinallyStatement = ParseBlock(root.GetNode("block"), parent);
      }
      #endregion

      #region Parse using statement
      private UsingStatement ParseUsingStatement(NodeInfo root, RuntimeObject parent)
      {
         var result = new UsingStatement(parent);
         result.SetPos(root);

         var node = root.GetNode("local_variable_declaration");
         if (!node.IsNull)
         {
            // A declaration parses to null, to one statement or to a StatementList. A single
            // statement is wrapped, so VariableDeclarators is a list whenever any declarator
            // survived and stays null otherwise.
            var temp = ParseLocalVariableDeclaration(node, result);
            if (temp != null && !(temp is StatementList))
            {
               temp = new StatementList(result) {Statements = {temp}};
            }
            result.VariableDeclarators = temp as StatementList;
         }
         else
         {
            // Otherwise the expression node is parsed into Expression, and VariableDeclarators
            // stays unset.
            result.Expression = ParseExpression(root.GetNode("expression"), result);
         }

         result.Statement = ParseEmbeddedStatement(root.GetNode("embedded_statement"), result);

         Check(result);

         return result;
      }
      #endregion

      #region Parse while statement
      private WhileStatement ParseWhileStatement(NodeInfo root, RuntimeObject parent)
      {
         var result = new WhileStatement(parent);
         result.SetPos(root);

         result.Expression = ParseExpression(root.GetNode("expression"), result);
         result.Statement = ParseEmbeddedStatement(root.GetNode("embedded_statement"), result);

         Check(result);

         return result;
      }
      #endregion      

      #region Parse top-level statements
      private void ParseTopLevelStatements(NodeInfo root, RuntimeObject parent, Pass pass)
      {
         // Only the type-definition pass and the member-initializer pass do work here. Every other
         // pass, and any unit without top_level_statements, returns at once.
         if (pass != Pass.CreateTypeDefinitions &&
             pass != Pass.CreateMemberInitializers)
         {
            return;
         }

         var statements = root.GetNode("top_level_statements");
         if (statements.IsNull)
         {
            return;
         }

         if (pass == Pass.CreateTypeDefinitions)
         {
            const string typeName = "_top_level_class";

            // When a type of that name is already registered, for example by another unit's
            // top-level statements, cs147 is reported and nothing is created.
            if (parent.TypeSystem().Types[typeName] != null)
            {
               Error(statements, "cs147");
               return;
            }

            var result = new ScriptTypeInfo(parent, typeName, Modifiers.Internal | Modifiers.Static);
            result.TypeSystem().Types.Add(result);

            // Main is built as internal static void Main(string[] args) and kept in the field, so
            // the later pass can fill in its body.
            _topLevelClassMainMethod = new ScriptMethodInfo(result, "Main", typeof(void), Modifiers.Internal | Modifiers.Static);
            _topLevelClassMainMethod.Parameters.Add(new Parameter(_topLevelClassMainMethod, "args", typeof(string[])));
         }
         else if (pass == Pass.CreateMemberInitializers)
         {
            if (_topLevelClassMainMethod == null)
            {
               return;
            }

            // The statements are parsed as a block parented to Main, so the locals, returns and
            // local functions in them are scoped to that method.
            _topLevelClassMainMethod.Body = ParseBlock(statements, _topLevelClassMainMethod);

            Check(_topLevelClassMainMethod);
         }
      }
      #endregion

      #region ParseType
      private TypeInfo[] ParseTypeArguments(NodeInfo root, RuntimeObject parent)
      {
         var result = new List<TypeInfo>();

         foreach (var child in root.GetNodes("type"))
         {
            result.Add(ParseType(child, parent));
         }

         return result.ToArray();
      }

      private void ParseNamePart(NodeInfo root, RuntimeObject parent, out string ident, out TypeInfo[] typeArguments)
      {
         ident = root.GetNode("ident").Text;
         typeArguments = ParseTypeArguments(root.GetNode("type_argument_list"), parent);
      }

      private TypeInfo ParsePredefinedType(NodeInfo root, RuntimeObject parent)
      {
         return parent.ToType(TypeMixins.GetPredefinedType(root.Text));
      }

      private TypeInfo ParseBaseType(NodeInfo root, RuntimeObject parent)
      {
         TypeInfo result = null;
            
         var predefinedType = root.GetNode("predefined_type");
         if (!predefinedType.IsNull)
         {
            result = ParsePredefinedType(predefinedType, parent);   
         }
         else
         {
            var searchFlags = SearchFlags.TypeOrNamespace | SearchFlags.NoFullScope;
            RuntimeObject resultObject = parent;

            foreach (var child in root.GetNodes("name_part"))
            {
               ParseNamePart(child, parent, out var ident, out var typeArguments);
               
               // Generic names are looked up by arity in the .NET backtick form:
               // Dictionary<string, int> is searched as Dictionary`2, while a plain List stays
               // List.
               var nameWithArity = ident + (typeArguments.Length > 0 ? "`" + typeArguments.Length : "");
               // The first part is searched from parent and each later part inside the item the
               // previous part found, so A.B looks for B within A.
               resultObject = FindItem(resultObject, nameWithArity, searchFlags) as RuntimeObject;

               if (resultObject == null)
               {
                  Error(child, "cs69", ident);
                  return TypeInfo.Bad;
               }

               if (typeArguments.Length > 0)
               {
                  // A generic part is closed with its parsed arguments before the next part is
                  // searched inside it.
                  resultObject = (resultObject as TypeInfo).MakeGenericType(typeArguments);
               }

               // After the first part, access checks are dropped for the next part's lookup.
               // Strict and Public are added when parent.HasParent reports the found type, and
               // cleared otherwise.
               searchFlags |= SearchFlags.IgnoreAccess;

               if (resultObject is TypeInfo && parent.HasParent(resultObject))
               {
                  searchFlags |= SearchFlags.Strict | SearchFlags.Public;
               }
               else
               {
                  searchFlags &= ~(SearchFlags.Strict | SearchFlags.Public);
               }
            }

            // A name that ends on a non-type item, such as a namespace, reports cs98 with that
            // item's name. Both error paths return TypeInfo.Bad rather than null, so callers can
            // continue.
            result = resultObject as TypeInfo;
            if (result == null)
            {
               Error(root, "cs98", (resultObject as INamedItem).Name);
               return TypeInfo.Bad;
            }
         }

         return result;
      }

      private bool ParseBaseType(NodeInfo root, RuntimeObject parent, out TypeInfo type)
      {
         type = ParseBaseType(root, parent);
         if (type == null) 
            return false;
            
         return true;
      }

      private bool ParseType(NodeInfo root, RuntimeObject parent, out TypeInfo type)
      {
         if (!ParseBaseType(root.GetNode("base_type"), parent, out type)) 
            return false;
            
         // Nullable is applied before any array rank, so int?[] is an array of int?. A type that
         // MakeNullableType rejects reports cs130.
         if (root.HasNode("nullable"))
         {
            var nullableType = type.MakeNullableType();
            if (nullableType == null)
            {
               Error(root, "cs130", TypeMixins.GetName(type));
               return false;
            }

            type = nullableType;
         }

         // Rank specifiers are applied from right to left, each with its rank-child count plus one
         // dimensions. For specifiers S1 S2, S2 wraps the element type first and S1 is applied
         // last as the outermost array.
         foreach (var rankSpecifier in root.GetNodes("rank_specifier").Reverse())
         {
            var dimensions = rankSpecifier.GetNodes("rank").Count() + 1;
            type = type.MakeArrayType(dimensions);
         }

         return true;
      }

      private TypeInfo ParseType(NodeInfo root, RuntimeObject parent)
      {
         if (ParseType(root, parent, out var result))
         {
            return result;
         }

         return TypeInfo.Bad;
      }
      #endregion

      #region ParseLocalVariableDeclaration
      private Variable CreateLocalVariable(NodeInfo root, RuntimeObject parent, TypeInfo type)
      {
         var name = root.Text;
         // If the NoFullScope, OnlyVariables search finds a variable of the same name, cs53 is
         // reported and null is returned; the caller then decides whether to drop or keep the
         // declaration.
         if (FindItem(parent, name, SearchFlags.NoFullScope | SearchFlags.OnlyVariables) != null)
         {
            Error(root, "cs53");
            return null;
         }

         // An Unknown type, which ParseLocalVariableType returns when no type node is given,
         // produces a VarVariable instead of a typed Variable.
         var result = type == TypeInfo.Unknown ? new VarVariable(parent, name) : new Variable(parent, name, type);
         result.SetPos(root);

         return result;
      }

      private TypeInfo ParseLocalVariableType(NodeInfo root, RuntimeObject parent)
      {
         var node = root.GetNode("type");
         if (!node.IsNull)
         {
            return ParseType(node, parent);
         }

         return TypeInfo.Unknown;
      }

      private Variable ParseEmbeddedVariableDeclaration(NodeInfo root, RuntimeObject parent)
      {
         var type = ParseLocalVariableType(root.GetNode("local_variable_type"), parent);
         if (type == null)
         {
            return null;
         }

         return CreateLocalVariable(root.GetNode("ident"), parent, type);
      }

      private Statement ParseLocalVariableDeclaration(NodeInfo root, RuntimeObject parent)
      {
         var type = ParseLocalVariableType(root.GetNode("local_variable_type"), parent);
         if (type == null)
         {
            return null;
         }

         var result = new StatementList(parent);

         foreach (var child in root.GetNodes("variable_declarator"))
         {
            // Each declarator gets its own DeclarationStatement, and its variable is created under
            // that statement. For example, int a = 1, b; gives two statements returned as a
            // StatementList, while a single declarator is returned alone.
            var declStat = new DeclarationStatement(parent);
            declStat.SetPos(child);
            declStat.Variable = CreateLocalVariable(child.GetNode("ident"), declStat, type);

            var expr = child.GetNode("expression");
            if (!expr.IsNull)
            {
               declStat.Expression = ParseExpression(expr, declStat);
            }

            // Check always runs first. The declaration is kept when Check passes or when the
            // variable was created, so a declaration is dropped only when Check fails on a
            // duplicate name.
            if (Check(declStat) || declStat.Variable != null)
            {
               result.Statements.Add(declStat);
            }
         }

         return result.Statements.Count == 0 ? null :
                result.Statements.Count == 1 ? result.Statements[0] : result;
      }
      #endregion
   }
}

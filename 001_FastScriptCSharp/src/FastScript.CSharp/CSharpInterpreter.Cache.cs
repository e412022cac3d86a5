/*
 * Keeps the runtime items the interpreter builds for declaration nodes, so that a later pass can
 * fetch the item an earlier pass made from the same node. Each compilation unit carries its own
 * CacheItems in InternalCache, and every lookup reaches that store through the node's
 * CompilationUnit. Each kind of item has its own table keyed by the node's Pos, so a class and a
 * method stored under equal positions never collide. The constructor must run over a unit before
 * any Add or Get is made for that unit's nodes.
 */
using FastScript.Ast;
using FastScript.Runtime.Types;

namespace FastScript.CSharp
{
   public partial class CSharpInterpreter
   {
      #region class Cache
      private partial class Cache
      {
         /// <summary>
         /// Replaces whatever InternalCache each unit held with an empty CacheItems, so building a
         /// new Cache starts every listed unit with empty tables.
         /// </summary>
         public Cache(CompilationUnit[] compilationUnits)
         {
            for (var i = 0; i < compilationUnits.Length; i++)
            {
               compilationUnits[i].InternalCache = new CacheItems();
            }
         }

         /// <summary>
         /// The as cast gives null when InternalCache holds no CacheItems, for example for a unit
         /// not passed to the constructor; the Add or Get that follows then throws a
         /// NullReferenceException.
         /// </summary>
         private CacheItems Get(NodeInfo node)
         {
            return node.CompilationUnit.InternalCache as CacheItems;
         }

         /// <summary>
         /// Stores the item under the node's Pos in the classes table. Interfaces and structs are
         /// also ScriptTypeInfo, but they go to tables of their own.
         /// </summary>
         public void AddClass(NodeInfo node, ScriptTypeInfo item)
         {
            Get(node).Classes.Add(node.Pos, item);
         }

         /// <summary>
         /// Returns false and leaves item at its default when nothing was stored for this node's
         /// Pos, following the usual TryGetValue pattern.
         /// </summary>
         public bool GetClass(NodeInfo node, out ScriptTypeInfo item)
         {
            return Get(node).Classes.TryGetValue(node.Pos, out item);
         }

         public void AddConst(NodeInfo node, ScriptConstFieldInfo item)
         {
            Get(node).Consts.Add(node.Pos, item);
         }

         public bool GetConst(NodeInfo node, out ScriptConstFieldInfo item)
         {
            return Get(node).Consts.TryGetValue(node.Pos, out item);
         }

         public void AddCtor(NodeInfo node, ScriptConstructorInfo item)
         {
            Get(node).Ctors.Add(node.Pos, item);
         }

         public bool GetCtor(NodeInfo node, out ScriptConstructorInfo item)
         {
            return Get(node).Ctors.TryGetValue(node.Pos, out item);
         }

         public void AddEnum(NodeInfo node, ScriptEnumInfo item)
         {
            Get(node).Enums.Add(node.Pos, item);
         }

         public bool GetEnum(NodeInfo node, out ScriptEnumInfo item)
         {
            return Get(node).Enums.TryGetValue(node.Pos, out item);
         }

         public void AddEnumMember(NodeInfo node, ScriptEnumMemberInfo item)
         {
            Get(node).EnumMembers.Add(node.Pos, item);
         }

         public bool GetEnumMember(NodeInfo node, out ScriptEnumMemberInfo item)
         {
            return Get(node).EnumMembers.TryGetValue(node.Pos, out item);
         }

         public void AddEvent(NodeInfo node, ScriptEventInfo item)
         {
            Get(node).Events.Add(node.Pos, item);
         }

         public bool GetEvent(NodeInfo node, out ScriptEventInfo item)
         {
            return Get(node).Events.TryGetValue(node.Pos, out item);
         }

         public void AddField(NodeInfo node, ScriptFieldInfo item)
         {
            Get(node).Fields.Add(node.Pos, item);
         }

         public bool GetField(NodeInfo node, out ScriptFieldInfo item)
         {
            return Get(node).Fields.TryGetValue(node.Pos, out item);
         }

         public void AddInterface(NodeInfo node, ScriptTypeInfo item)
         {
            Get(node).Interfaces.Add(node.Pos, item);
         }

         public bool GetInterface(NodeInfo node, out ScriptTypeInfo item)
         {
            return Get(node).Interfaces.TryGetValue(node.Pos, out item);
         }

         public void AddMethod(NodeInfo node, ScriptMethodInfo item)
         {
            Get(node).Methods.Add(node.Pos, item);
         }

         public bool GetMethod(NodeInfo node, out ScriptMethodInfo item)
         {
            return Get(node).Methods.TryGetValue(node.Pos, out item);
         }

         /// <summary>
         /// Operators are kept apart from ordinary methods even though both are ScriptMethodInfo,
         /// so GetMethod never returns an operator.
         /// </summary>
         public void AddOperator(NodeInfo node, ScriptMethodInfo item)
         {
            Get(node).Operators.Add(node.Pos, item);
         }

         public bool GetOperator(NodeInfo node, out ScriptMethodInfo item)
         {
            return Get(node).Operators.TryGetValue(node.Pos, out item);
         }

         public void AddProperty(NodeInfo node, ScriptPropertyInfo item)
         {
            Get(node).Properties.Add(node.Pos, item);
         }

         public bool GetProperty(NodeInfo node, out ScriptPropertyInfo item)
         {
            return Get(node).Properties.TryGetValue(node.Pos, out item);
         }

         public void AddStruct(NodeInfo node, ScriptTypeInfo item)
         {
            Get(node).Structs.Add(node.Pos, item);
         }
      }
      #endregion
   }
}

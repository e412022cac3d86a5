using FastScript.Ast;
using FastScript.Runtime.Types;
using System;
using System.Collections.Generic;

namespace FastScript.Runtime
{
    /// <summary>
    /// Methods extensions for runtime
    /// </summary>
    public static class RuntimeMixins
    {
        /// <summary>
        /// Type system
        /// </summary>
        /// <param name="obj">Any object in the tree</param>
        /// <returns>Returns the type system</returns>
        public static TypeSystem TypeSystem(this RuntimeObject obj)
        {
            // The search includes obj itself and returns null when no TypeSystem is found.
            return obj.FindObjectOfType<TypeSystem>();
        }
        /// <summary>
        /// Converts <see cref="System.Type"/> to <see cref="TypeInfo"/>
        /// </summary>
        /// <param name="obj">Any object in the tree</param>
        /// <param name="type">.NET type</param>
        /// <returns>The corresponding <see cref="TypeInfo"/></returns>
        public static TypeInfo ToType(this RuntimeObject obj, System.Type type)
        {
            if (type == null)
                return null;
            // A null type gives null. Otherwise obj or one of its parents must be a TypeSystem.
            return obj.TypeSystem().TypeProvider.GetType(type);
        }

        /// <summary>
        /// Returns the closest object on the tree to the specified object that is of type <typeparamref name="T"/>
        /// </summary>
        /// <returns>The object in the hierarchy of the specified object.</returns>
        /// <param name="obj">A runtime object.</param>
        /// <typeparam name="T">Type of the searched parent.</typeparam>
        public static T FindObjectOfType<T>(this RuntimeObject obj) where T : class
        {
            // obj itself is checked first, then its parents from nearest to farthest, so the
            // closest match wins.
            while (obj != null)
            {
                var x = obj as T;
                if (x != null)
                    return x;
                obj = obj.Parent;
            }
            return null;
        }

        /// <summary>
        /// Find the parent of runntime object.
        /// </summary>
        /// <returns>The parent of type <typeparamref name="T"/>.</returns>
        /// <param name="obj">Object.</param>
        /// <typeparam name="T">Type of the parent.</typeparam>
        public static T FindParentOfType<T>(this RuntimeObject obj) where T : class
        {
            // This skips obj itself. A null Parent is fine because the extension method's loop
            // treats null as "not found".
            return obj?.Parent.FindObjectOfType<T>();
        }

        /// <summary>
        /// Determines whether the object has the specified parent in its runtime parents.
        /// </summary>
        /// <returns><c>true</c> if this instance has the specified parent the specified obj parent; otherwise, <c>false</c>.</returns>
        /// <param name="obj">Object.</param>
        /// <param name="parent">Parent.</param>
        public static bool HasParent(this RuntimeObject obj, RuntimeObject parent)
        {
            // obj counts as its own parent here, so obj.HasParent(obj) is true.
            while (obj != null)
            {
                if (obj == parent)
                    return true;
                obj = obj.Parent;
            }
            return false;
        }

        /// <summary>
        /// Find the enclosing member for the object.
        /// </summary>
        /// <returns>The member.</returns>
        /// <param name="obj">Object.</param>
        public static FastScript.Runtime.Types.MemberInfo FindEnclosingMember(this RuntimeObject obj)
        {
            while (obj != null)
            {
                var member = obj as FastScript.Runtime.Types.MemberInfo;
                // Only a member declared directly on a type counts. Members nested under other
                // members are passed over, so the outermost member of a type is returned.
                if (member != null && member.Parent is TypeInfo)
                    return member;
                obj = obj.Parent;
            }
            return null;
        }

        /// <summary>
        /// Finds the enclosing type for an object.
        /// </summary>
        /// <returns>The type.</returns>
        /// <param name="obj">Object.</param>
        public static TypeInfo FindEnclosingType(this RuntimeObject obj)
        {
            return obj.FindEnclosingMember()?.Parent as TypeInfo;
        }

        /// <summary>
        /// Determines whether this instance is accessible by constructor
        /// </summary>
        /// <returns><c>true</c> if is accessible the specified caller; otherwise, <c>false</c>.</returns>
        /// <param name="obj">This.</param>
        /// <param name="caller">Caller.</param>
        public static bool IsAccessibleFromConstructor(this FastScript.Runtime.Types.MemberInfo obj, RuntimeObject caller)
        {
            if (caller == null)
                return false;
            // Only the nearest MethodBase is looked at. If that is not a constructor, the result
            // is false even inside an outer constructor. obj must be declared on the constructor's
            // own type.
            var constructor = caller.FindObjectOfType<MethodBase>() as ScriptConstructorInfo;
            if (constructor != null && obj.Parent == constructor.DeclaringType)
                return true;

            return false;
        }

        /// <summary>
        /// Adds an error to the diagnostics of <see cref="LanguageProvider"/>
        /// </summary>
        /// <param name="obj">Object on whichi position the error occured.</param>
        /// <param name="code">Error code/</param>
        /// <param name="args">Args to the error.</param>
        public static void Error(this RuntimeObject obj, string code, params object[] args)
        {
            // The error position comes from Node, so SetPos must have been called, and a
            // TypeSystem must be reachable from obj.
            obj.TypeSystem().LanguageProvider.Diagnostic.Errors.Add(obj.Node.CompilationUnit, obj.Node.ErrorPos, obj.Node.ErrorWidth, code, args);
        }

    }
    /// <summary>
    /// This is the root object for anything in the runtime
    /// </summary>
    public class RuntimeObject
    {
        /// <summary>
        /// Gets the runtime parent of this instance
        /// </summary>
        /// <value>The parent.</value>
        public RuntimeObject Parent { get; }
        /// <summary>
        /// Gets the source code information node (Node).
        /// </summary>
        /// <value>The node.</value>
        public FastScript.Ast.NodeInfo Node { get; private set; }

        internal virtual IEnumerable<INamedItem> FindThisItems(string name, SearchFlags flags)
        {
            var scope = this as INameScope;
            if (scope != null)
            {
                // Only an object that is a name scope contributes its own items, and each item is
                // filtered through its own Match.
                foreach (var item in scope.Items.Find(name))
                {
                    var obj = item as RuntimeObject;
                    if (obj != null && obj.Match(flags))
                        yield return item;
                }
            }
        }
        internal virtual IEnumerable<INamedItem> FindParentItems(string name, SearchFlags flags)
        {
            if (Parent != null)
            {
                foreach (var item in Parent.FindItems(name, flags))
                    yield return item;
            }
        }
        /// <summary>
        /// Finds all items with the specified name and flags
        /// </summary>
        /// <returns>The items found</returns>
        /// <param name="name">Name of the item.</param>
        /// <param name="flags">Search flags.</param>
        public IEnumerable<INamedItem> FindItems(string name, SearchFlags flags)
        {
            // Items from this object come before items from its parents, nearest first. Callers
            // taking the first result therefore get the innermost declaration. ThisMemberOnly
            // stops after this object's own items.
            foreach (var item in FindThisItems(name, flags))
                yield return item;
            if ((flags & SearchFlags.ThisMemberOnly) != 0)
                yield break;
            foreach (var item in FindParentItems(name, flags))
                yield return item;
        }
        /// <summary>
        /// Determines whether the object's kind matches the searchging criteria
        /// </summary>
        /// <returns><c>true</c> if match the specified flags; otherwise, <c>false</c>.</returns>
        /// <param name="flags">Flags.</param>
        internal virtual bool Match(SearchFlags flags)
        {
            // By default an object matches every search. Subclasses narrow this.
            return true;
        }
        /// <summary>
        /// Sets the source code node information - this just allows for outside software access
        /// </summary>
        /// <param name="node">Node.</param>
        public void SetPos(FastScript.Ast.NodeInfo node)
        {
            // Node stays null until this is called.
            Node = node;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimeObject"/> class.
        /// </summary>
        /// <param name="parent">Parent object.</param>
        public RuntimeObject(RuntimeObject parent)
        {
            Parent = parent;
        }

    }
}

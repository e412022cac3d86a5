using FastScript.Ast;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FastScript.Runtime
{
	public interface INameScope
	{
		/// <summary>
		/// Gets the items in this scope.
		/// </summary>
		/// <value>The items.</value>
		NameScopeItems Items { get; }
	}

	/// <summary>
	/// Namespace.
	/// </summary>
	public class Namespace : RuntimeObject, INameScope, INamedItem
	{

		/// <summary>
		/// Gets the items in this namespace.
		/// </summary>
		/// <value>The items.</value>
		public NameScopeItems Items { get; }
		/// <summary>
		/// Gets the namespace name.
		/// </summary>
		/// <value>The name.</value>
		public string Name { get; }
		/// <summary>
		/// Gets or sets the "using" namespaces
		/// </summary>
		/// <value>The usings.</value>
		public Namespace[] Usings { get; set; }

		/// <summary>
		/// Items from the using namespaces come first, filtered by flags here. Only direct items of
		/// each used namespace are searched, not its parents or its own usings. Results from the
		/// parent chain follow.
		/// </summary>
		internal override IEnumerable<INamedItem> FindParentItems(string name, SearchFlags flags)
		{
			if (Usings != null)
			{
				foreach (var ns in Usings)
				{
					foreach (var item in ns.Items.Find(name))
						if (item is RuntimeObject obj && obj.Match(flags))
							yield return item;
				}
			}
			foreach (var item in base.FindParentItems(name, flags))
				yield return item;
		}

		/// <summary>
		/// Determines whether the item matches the search flags.
		/// </summary>
		/// <returns><c>true</c> if match the specified flags; otherwise, <c>false</c>.</returns>
		/// <param name="flags">Flags.</param>
		internal override bool Match(SearchFlags flags)
		{
			return (flags & SearchFlags.Namespace) != 0;
		}

		/// <summary>
		/// Clears this instance.
		/// </summary>
		internal void Clear()
		{
			Items.Clear();
		}

		/// <summary>
		/// Returns <c>Namespace X</c> where <c>X</c> is <see cref="Name"/>
		/// </summary>
		/// <returns>The string.</returns>
		public override string ToString()
		{
			return "Namespace " + Name;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="FastScript.Runtime.Namespace"/> class.
		/// </summary>
		/// <param name="parent">Parent.</param>
		/// <param name="name">Name.</param>
		public Namespace(RuntimeObject parent, string name) : base(parent)
		{
			Items = new NameScopeItems(this);
			Name = name;
			Usings = null;
			this.AddToScope();
		}
	}
	/// <summary>
	/// Method extensions for namespace.
	/// </summary>
	public static class NamespaceMixins
	{
		private static Namespace FindName(Namespace ns, string name, bool searchInParent)
		{
			while (ns != null)
			{
				// Find can return non-namespace items with the same name. Only the first namespace
				// among them counts.
				var found = ns.Items.Find(name).OfType<Namespace>().FirstOrDefault();
				if (found != null)
					return found;
				if (!searchInParent)
					return null;
				// The upward search stops at the first parent that is not a Namespace.
				ns = ns.Parent as Namespace;
			}
			return null;
		}
		/// <summary>
		/// Finds the simple namespace - a name with no dots.
		/// </summary>
		/// <returns>The simple namespace.</returns>
		/// <param name="ns">This Namespace.</param>
		/// <param name="name">Name without any dots inside.</param>
		/// <param name="searchInParent">If set to <c>true</c> search in parent.</param>
		/// <param name="createIfNotFound">Create the namespace if not found.</param>
		public static Namespace FindSimpleNamespace(this Namespace ns, string name, bool searchInParent, bool createIfNotFound)
		{
			var found = FindName(ns, name, searchInParent);
			if (found == null)
			{
				if (!createIfNotFound)
					return null;
				// The new namespace is created under ns itself, even when the search also looked
				// in its parents.
				found = new Namespace(ns, name);
			}
			return found;
		}

		/// <summary>
		/// Finds the complex namespace - namespace with possibly dots
		/// </summary>
		/// <returns>The complex namespace.</returns>
		/// <param name="ns">This namespace.</param>
		/// <param name="complexName">Complex name (name with possibly dots)</param>
		/// <param name="searchInParent">If set to <c>true</c> search in parent.</param>
		/// <param name="createIfNotFound">Create namespaces that do not exist.</param>
		public static Namespace FindComplexNamespace(this Namespace ns, string complexName, bool searchInParent = false, bool createIfNotFound = false)
		{
			// Each dot-separated segment is resolved inside the one found for the previous
			// segment.
			foreach (var name in complexName.Split('.'))
			{
				ns = ns.FindSimpleNamespace(name, searchInParent, createIfNotFound);
				if (ns == null)
					return null;
				// Only the first segment may come from an enclosing namespace. In "A.B", A may be
				// found in a parent, but B must be a direct child of A.
				searchInParent = false;
			}
			return ns;
		}

		/// <summary>
		/// Gets the current namespace plus namespaces used by this namespace
		/// </summary>
		/// <returns>The namespaces.</returns>
		/// <param name="obj">Object to get namespaces from.</param>
		public static List<Namespace> GetNamespacesAvailable(this RuntimeObject obj)
		{
			var res = new List<Namespace>();
			// Innermost first, each namespace followed by its usings. Duplicates are not removed.
			while (obj != null)
			{
				var ns = obj as Namespace;
				if (ns != null)
				{
					res.Add(ns);
					if (ns.Usings != null)
					{
						foreach (var use in ns.Usings)
							res.Add(use);
					}
				}
				obj = obj.Parent;
			}
			return res;
		}
	}
}

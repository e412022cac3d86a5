using System;
using System.Collections.Generic;
using System.Linq;

namespace FastScript.Runtime
{
	/// <summary>
	/// <see cref="INamedItem"/>s contained in a <see cref="Namespace"/>
	/// </summary>
	public class NameScopeItems : IEnumerable<INamedItem>
	{
		/// <summary>
		/// _items doubles as the "initialized" flag: null means items have not been collected yet,
		/// or were dropped by Clear.
		/// </summary>
		private readonly RuntimeObject _owner;
		private List<INamedItem> _items;
		private Dictionary<string, List<INamedItem>> _names;
		private bool _caseSensitive;
		/// <summary>
		/// Occurs when the object is about to collect items for the first time.
		/// </summary>
		public event EventHandler Init;

		/// <summary>
		/// Both collections are created before Init fires, so an Init handler can call Add without
		/// re-entering initialization. Init fires again after every Clear.
		/// </summary>
		private void EnsureInit()
		{
			if (_items != null)
				return;
			_items = new List<INamedItem>();
			_names = new Dictionary<string, List<INamedItem>>();
			// this cannot be done in the constructor, as the constructor is usually called when the parent is not yet completed
			_caseSensitive = _owner.TypeSystem()?.LanguageProvider.CaseSensitive ?? true;
			Init?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>A <see cref="IEnumerator{INamedItem}"/> that can be used to iterate through the collection.</returns>
		public IEnumerator<INamedItem> GetEnumerator()
		{
			EnsureInit();
			return _items.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			EnsureInit();
			return _items.GetEnumerator();
		}

		/// <summary>
		/// Adds the specified item.
		/// </summary>
		/// <param name="item">Item.</param>
		public void Add(INamedItem item)
		{
			EnsureInit();
			_items.Add(item);
			// A null name is stored under the empty-string key because a dictionary key cannot be
			// null.
			var name = (_caseSensitive ? item.Name : item.Name.ToLower()) ?? "";
			// Several items may share one name, for example overloads, so each key holds a list in
			// insertion order.
			if (!_names.TryGetValue(name, out List<INamedItem> list))
			{
				list = new List<INamedItem>();
				list.Add(item);
				_names.Add(name, list);
			}
			else
				list.Add(item);
		}

		/// <summary>
		/// Removes the specified item.
		/// </summary>
		/// <param name="item">Item.</param>
		public void Remove(INamedItem item)
		{
			EnsureInit();
			_items.Remove(item);
			// The key is rebuilt from the current Name. It matches only if the name has not
			// changed since Add.
			var name = (_caseSensitive ? item.Name : item.Name.ToLower()) ?? "";
			if (_names.TryGetValue(name, out List<INamedItem> list))
			{
				list.Remove(item);
				// Empty lists are dropped, so every key in _names has at least one item.
				if (list.Count == 0)
					_names.Remove(name);
			}
		}

		/// <summary>
		/// Finds all items with the specified name.
		/// </summary>
		/// <returns>The find.</returns>
		/// <param name="name">Name.</param>
		public IEnumerable<INamedItem> Find(string name)
		{
			EnsureInit();
			// With no items this returns before name is used, so a null name yields nothing here.
			// As an iterator, none of this runs until enumeration starts.
			if (_items.Count == 0)
				yield break;

			if (!_caseSensitive)
				name = name.ToLower();
			if (_names.TryGetValue(name, out List<INamedItem> list))
			{
				foreach (var item in list)
					yield return item;
			}
		}

		/// <summary>
		/// Clears this instance.
		/// </summary>
		public void Clear()
		{
			_items?.Clear();
			_names?.Clear();
			// Resetting to null makes the next access collect the items again and raise Init
			// again.
			_items = null;
			_names = null;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NameScopeItems"/> class.
		/// </summary>
		/// <param name="owner">Owner.</param>
		public NameScopeItems(RuntimeObject owner)
		{
			_owner = owner;
		}
	}

	/// <summary>
	/// Method extensions for name scopes.
	/// </summary>
	public static class NameScopeMixins
	{
		/// <summary>
		/// Finds the first item with the specified name in the scope.
		/// </summary>
		/// <returns>The item or null.</returns>
		/// <param name="scope">Scope.</param>
		/// <param name="name">Name.</param>
		public static INamedItem Find(this INameScope scope, string name)
		{
			return scope.Items.Find(name).FirstOrDefault();
		}

		/// <summary>
		/// Finds an item by the parts of its complex name, each part searched in the scope found by the previous one.
		/// </summary>
		/// <returns>The item or null.</returns>
		/// <param name="scope">Scope.</param>
		/// <param name="nameParts">Name parts.</param>
		public static INamedItem Find(this INameScope scope, string[] nameParts)
		{
			INamedItem found = null;
			// Each part is looked up in the scope found for the previous part. If a middle item is
			// not an INameScope, the next part returns null. An empty array returns null.
			foreach (var part in nameParts)
			{
				if (scope == null)
					return null;
				found = scope.Find(part);
				scope = found as INameScope;
			}
			return found;
		}

		/// <summary>
		/// Adds the item to the closest parent scope.
		/// </summary>
		/// <param name="item">Item.</param>
		public static void AddToScope(this INamedItem item)
		{
			// The search starts at the item's parent, so an item that is itself a scope is added
			// to its enclosing scope. Items that are not RuntimeObjects are ignored.
			var obj = item as RuntimeObject;
			if (obj != null)
				obj.FindParentOfType<INameScope>()?.Items.Add(item);
		}
	}
}

using System;
using FastScript.Runtime.Types;

namespace FastScript.Runtime
{
	/// <summary>
	/// A variable with it value in a data context
	/// </summary>
	public class Variable : Expression, INamedItem
	{
		private readonly int _slot;

		/// <summary>
		/// Gets the name of the variable
		/// </summary>
		/// <value>The name.</value>
		public string Name { get; }
		/// <summary>
		/// Gets the type of the variable.
		/// </summary>
		/// <value>The type.</value>
		public override TypeInfo Type { get; }
		/// <summary>
		/// A variable is never readonly.
		/// </summary>
		/// <returns>Always <c>false</c>.</returns>
		/// <param name="caller">Caller.</param>
		public override bool IsReadonly(RuntimeObject caller) => false;

		/// <summary>
		/// Gets the owner.
		/// </summary>
		/// <value>The owner.</value>
		public IDataContextOwner Owner { get; }

		/// <summary>
		/// Gets value of this instance from the data context.
		/// </summary>
		/// <returns>The value.</returns>
		/// <param name="context">Context.</param>
		public override object GetValue(DataContext context)
		{
			// The slot index is valid only in a context owned by Owner. A context from a nested
			// owner is walked until the matching one is found.
			if (context.Owner != Owner)
			{
				context = context.FindOwnedBy(Owner);
				if (context == null)
					throw new Exception("Cannot find DataContext");
			}
			return context.GetValue(_slot);
		}

		/// <summary>
		/// Sets value of this instance to the data in the context.
		/// </summary>
		/// <param name="context">Context.</param>
		/// <param name="value">Value.</param>
		public override void SetValue(DataContext context, object value)
		{
			if (context.Owner != Owner)
			{
				context = context.FindOwnedBy(Owner);
				if (context == null)
					throw new Exception("Cannot find DataContext");
			}
			context.SetValue(_slot, value);
		}

		/// <summary>
		/// Determines whether the object's kind matches the searchging criteria
		/// </summary>
		/// <returns><c>true</c> if match the specified flags; otherwise, <c>false</c>.</returns>
		/// <param name="flags">Flags.</param>
		internal override bool Match(SearchFlags flags)
		{
			// Variables are found only by searches for method-local items, and never by static
			// searches.
			if ((flags & SearchFlags.MethodLocalItem) == 0)
				return false;
			if ((flags & SearchFlags.Static) != 0)
				return false;
			return true;
		}

		/// <summary>
		/// Returns string <c>Variable X</c> where <c>X</c> is the variable name.
		/// </summary>
		/// <returns>The string.</returns>
		public override string ToString()
		{
			return "Variable " + Name;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="Variable"/> class.
		/// </summary>
		/// <param name="parent">Parent.</param>
		/// <param name="name">Name.</param>
		/// <param name="type">Type.</param>
		public Variable(RuntimeObject parent, string name, TypeInfo type) : base(parent)
		{
			if (parent == null)
				throw new ArgumentNullException(nameof(parent));

			// Name must be set before AddToScope, because the scope keys items by Name.
			Name = name;
			Type = type;
			// The nearest IDataContextOwner above the variable holds its value. Constructing a
			// variable always reserves a slot there and registers the variable in the closest
			// scope.
			Owner = this.FindParentOfType<IDataContextOwner>();
			if (Owner == null)
				throw new Exception("Cannot find IDataContextOwner in the parent tree");
			_slot = Owner.AddSlot(this);
			this.AddToScope();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Variable"/> class.
		/// </summary>
		/// <param name="parent">Parent.</param>
		/// <param name="name">Name.</param>
		/// <param name="type">Type.</param>
		public Variable(RuntimeObject parent, string name, Type type) : this(parent, name, parent.ToType(type))
		{
		}
	}
}

using System;
using FastScript.Runtime.Types;

namespace FastScript.Runtime
{
	/// <summary>
	/// An object that contains values for <see cref="DataContext"/>
	/// </summary>
	public interface IDataContextOwner
	{
		/// <summary>
		/// Adds a slot to this scope
		/// </summary>
		/// <param name="variable">A variable that reserves this slot</param>
		int AddSlot(RuntimeObject variable);
	}

	/// <summary>
	/// A data context.
	/// </summary>
	public class DataContext
	{
		/// <summary>
		/// Slot storage, fixed at construction to capacity entries. Slot indices outside
		/// 0..capacity-1 throw.
		/// </summary>
		private readonly object[] _data;
		private readonly bool _isInstanceContext;

		/// <summary>
		/// Gets the underlying data object.
		/// </summary>
		internal object[] Data => _data;
		/// <summary>
		/// Gets the parent context.
		/// </summary>
		public DataContext Parent { get; private set; }
		/// <summary>
		/// Gets the owner.
		/// </summary>
		public IDataContextOwner Owner { get; }
		/// <summary>
		/// Gets the context of the instance in which the code is executed. Returns null, 
		/// if the code is executed in the static method context.
		/// </summary>
		public DataContext InstanceContext
		{
			get
			{
				// Walks up the parents to the nearest instance context. The result is null when no
				// context in the chain is one.
				if (!_isInstanceContext)
					return Parent?.InstanceContext;
				return this;
			}
		}
		/// <summary>
		/// Gets value at the specified slot.
		/// </summary>
		/// <param name="slot">Slot.</param>
		public object GetValue(int slot)
		{
			return _data[slot];
		}
		/// <summary>
		/// Sets value at the specified slot.
		/// </summary>
		/// <param name="slot">Slot.</param>
		/// <param name="value">VAlue.</param>
		public void SetValue(int slot, object value)
		{
			_data[slot] = value;
		}
		/// <summary>
		/// Replaces parent.
		/// </summary>
		/// <param name="parent">Parent.</param>
		internal void SetParent(DataContext parent)
		{
			Parent = parent;
		}
		/// <summary>
		/// Clones this instance.
		/// </summary>
		internal DataContext Clone()
		{
			var clone = new DataContext(Parent, Owner, Data.Length, _isInstanceContext);
			for (int i = 0; i < Data.Length; i++)
				clone.Data[i] = Data[i] is DataContext { Owner: TypeInfo { IsValueType: true } } field ? field.Clone() : Data[i];
			return clone;
		}

		/// <summary>
		/// Identity hash of this object, unaffected by any script override of GetHashCode.
		/// </summary>
		internal int HashCode => base.GetHashCode();

		/// <summary>
		/// Looks up the VMT slot of the base method. If the slot holds a different method, the
		/// script type overrides it, and the override is invoked on this context. Returns false
		/// when it is not overridden, so the caller falls back to default behaviour.
		/// </summary>
		private bool TryCallVirtualMethod(ScriptTypeInfo type, FastScript.Runtime.Types.MethodInfo method, object[] args, out object result)
		{
			var ovr = type.VMT.Get((method as IVirtualMember).VmtSlot) as FastScript.Runtime.Types.MethodInfo;
			if (ovr != method)
			{
				result = ovr.Invoke(this, args);
				return true;
			}
			result = null;
			return false;
		}

		public override string ToString()
		{
			var owner = Owner as ScriptTypeInfo;

			if(owner!=null)
			{
				object result;
				// Without a script ToString override, a script instance prints its type's full
				// name.
				if (TryCallVirtualMethod(owner, owner.TypeSystem().ScriptBaseClass.ToStringMethod, null, out result))
					return (string)result;
				return owner.FullName;
			}
			return base.ToString();
		}

		public override bool Equals(object obj)
		{
			var owner = Owner as ScriptTypeInfo;

			if (owner != null)
			{
				object result;
				if (TryCallVirtualMethod(owner, owner.TypeSystem().ScriptBaseClass.EqualsMethod, new object[] { obj }, out result))
					return (bool)result;
			}
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			var owner = Owner as ScriptTypeInfo;

			if (owner != null)
			{
				object result;
				if (TryCallVirtualMethod(owner, owner.TypeSystem().ScriptBaseClass.GetHashCodeMethod, null, out result))
					return (int)result;
			}
			return base.GetHashCode();
		}



		/// <summary>
		/// Initializes a new instance of the <see cref="DataContext"/> class.
		/// </summary>
		/// <param name="parent">Parent context.</param>
		/// <param name="owner">Owner</param>
		/// <param name="capacity">Scope capacity.</param>
		/// <param name="isInstanceContext">If set to <c>true</c> is instance context.</param>
		public DataContext(DataContext parent, IDataContextOwner owner, int capacity, bool isInstanceContext = false)
		{
			Parent = parent;
			Owner = owner;
			_isInstanceContext = isInstanceContext;
			_data = new object[capacity];
		}
	}

	/// <summary>
	/// Useful methods for data context
	/// </summary>
	public static class DataContextMixins
	{
		/// <summary>
		/// Finds the innermost context owned by the specified owner.
		/// </summary>
		/// <returns>Context.</returns>
		/// <param name="context">Context.</param>
		/// <param name="owner">Owner.</param>
		public static DataContext FindOwnedBy(this DataContext context, IDataContextOwner owner)
		{
			// Owners are compared by reference. Returns the nearest match walking up the parents,
			// or null.
			while (context != null)
			{
				if (context.Owner == owner)
					return context;

				context = context.Parent;
			}
			return null;
		}

		/// <summary>
		/// Finds the innermost context whose owner is of type <typeparamref name="T"/> 
		/// </summary>
		/// <returns>The innermost context whose owner is of type <typeparamref name="T"/>.</returns>
		/// <param name="context">Context.</param>
		/// <typeparam name="T">Type of the owner.</typeparam>
		public static T FindOwner<T>(this DataContext context) where T : class
		{
			while (context != null)
			{
				// Returns the owner itself, not the context. Returns null when no owner in the
				// chain is a T.
				if (context.Owner is T)
					return (T)context.Owner;
				context = context.Parent;
			}
			return null;
		}
	}
}

using System;
using FastScript.Runtime.Types;

namespace FastScript.Runtime
{
	/// <summary>
	/// A variable that can be defined with the keyword 'var' 
	/// and it's type is interred from initialization of the variable
	/// </summary>
	public class VarVariable : Variable
	{
		private TypeInfo _type;
		/// <summary>
		/// Gets the type of the variable
		/// </summary>
		/// <value>The type.</value>
		public override TypeInfo Type => _type;
		/// <summary>
		/// Sets the type of this variable.
		/// </summary>
		/// <param name="type">Type.</param>
		public void SetType(TypeInfo type)
		{
			_type = type;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VarVariable"/> class.
		/// </summary>
		/// <param name="parent">Parent.</param>
		/// <param name="name">Name.</param>
		public VarVariable(RuntimeObject parent, string name) : base(parent, name, TypeInfo.Unknown)
		{
			// Type reads _type, not the type passed to the base, so it reports Unknown until
			// SetType supplies the inferred type.
			_type = TypeInfo.Unknown;
		}
	}
}

using System;
using System.Linq;
using FastScript.Runtime.Types;

namespace FastScript.Runtime
{
	/// <summary>
	/// An expression - Statement that returns a value
	/// </summary>
	public abstract class Expression : RuntimeObject
	{
		/// <summary>
		/// Gets value of this expression
		/// </summary>
		/// <returns>Value.</returns>
		/// <param name="context">Data context.</param>
		public abstract object GetValue(DataContext context);
		/// <summary>
		/// Determines wether the assignment to this expression is valid 
		/// and readonly fields can be assigned.
		/// </summary>
		/// <returns><c>true</c> if is readonly the specified caller; otherwise, <c>false</c>.</returns>
		/// <param name="caller">Caller.</param>
		public virtual bool IsReadonly(RuntimeObject caller) => true;
		/// <summary>
		/// Gets type of the value
		/// </summary>
		/// <value>The type.</value>
		public abstract TypeInfo Type { get; }
		/// <summary>
		/// Gets a value indicating whether this <see cref="Expression"/> is a constant
		/// </summary>
		/// <value><c>true</c> if this instance is constant; otherwise, <c>false</c>.</value>
		public virtual bool IsConstant => false;
		/// <summary>
		/// The parent expression result of which is assigned to this expression or a null if none. 
		/// This could be for example if this expression is used as a method call parameter.
		/// This allows for example to implicitly convert consts (1) from type of parameter to the method 
		/// or even to call method implicitly.
		/// </summary>
		/// <value>The parent expression.</value>
		public Expression ParentExpression { get; set; }
		/// <summary>
		/// If this instance allows for assignment then assigns value to it
		/// </summary>
		/// <param name="context">Data context</param>
		/// <param name="value">Value assigned to this expression</param>
		public virtual void SetValue(DataContext context, object value) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="Expression"/> class.
		/// </summary>
		/// <param name="parent">Runtime parent.</param>
		public Expression(RuntimeObject parent) : base(parent) { }
	}
}

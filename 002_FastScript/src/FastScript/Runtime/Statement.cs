using System;

namespace FastScript.Runtime
{
	/// <summary>
	/// A statement in the AST
	/// </summary>
	public abstract class Statement : RuntimeObject
	{
		/// <summary>
		/// Enum value for <see cref="Execute(DataContext)"/> return value
		/// </summary>
		public enum State : int
		{
			/// <summary>
			/// No statement - executes the next one
			/// </summary>
			None = 0,
			/// <summary>
			/// Break the current loop
			/// </summary>
			Break,
			/// <summary>
			/// Continue the loop with next itaration
			/// </summary>
			Continue,
			/// <summary>
			/// Return the current method or function
			/// </summary>
			Return
		}

		/// <summary>
		/// Executes the next statement
		/// </summary>
		/// <returns>The <see cref="State"/> after execution of the statement</returns>
		/// <param name="context">Context.</param>
		public abstract State Execute(DataContext context);

		/// <summary>
		/// Executes the specified statement.
		/// </summary>
		/// <returns>The <see cref="State"/> after executing the statement.</returns>
		/// <param name="statement">Statement or null.</param>
		/// <param name="context">Context.</param>
		public State Execute(Statement statement, DataContext context) => statement == null ? State.None : statement.Execute(context);

		/// <summary>
		/// Initializes a new instance of the <see cref="Statement"/> class.
		/// </summary>
		/// <param name="parent">Parent.</param>
		public Statement(RuntimeObject parent) : base(parent) { }
	}
}

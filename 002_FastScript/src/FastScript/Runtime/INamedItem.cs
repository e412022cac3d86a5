namespace FastScript.Runtime
{
	/// <summary>
	/// An item that can be found by its name in a name scope
	/// </summary>
	public interface INamedItem
	{
		/// <summary>
		/// Gets the name of the item
		/// </summary>
		string Name { get; }
	}
}

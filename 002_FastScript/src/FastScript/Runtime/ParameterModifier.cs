namespace FastScript.Runtime
{
	/// <summary>
	/// Parameter passing modifier; the order matters: modifiers after <see cref="In"/> write back to the caller
	/// </summary>
	public enum ParameterModifier
	{
		/// <summary>
		/// None is zero, so a default-initialized modifier means no modifier.
		/// </summary>
		None,
		In,
		Out,
		Ref
	}
}

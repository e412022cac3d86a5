using System;

namespace FastScript.Runtime
{
	/// <summary>
	/// A method parameter.
	/// </summary>
	public class Parameter : Variable
	{
		/// <summary>
		/// Gets a value indicating whether this <see cref="Parameter"/> is a param array.
		/// </summary>
		/// <value><c>true</c> if is a param array; otherwise, <c>false</c>.</value>
		public bool IsParamArray { get; }
		/// <summary>
		/// Gets the parameter modifier.
		/// </summary>
		/// <value>The modifier.</value>
		public ParameterModifier Modifier { get; }
		/// <summary>
		/// Gets a value indicating whether this <see cref="Parameter"/> has a default value.
		/// </summary>
		/// <value><c>true</c> if has default value; otherwise, <c>false</c>.</value>
		public bool HasDefaultValue { get; private set; }
		/// <summary>
		/// Gets the default value.
		/// </summary>
		/// <value>The default value.</value>
		public object DefaultValue { get; private set; }

		/// <summary>
		/// Gets the source code representation of this parameter.
		/// </summary>
		/// <returns>Returns string representation of this parameter.</returns>
		public override string ToString()
		{
			return $"Parameter {Name}: {Type}";

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Parameter"/> class.
		/// </summary>
		/// <param name="parent">Parent.</param>
		/// <param name="name">Name.</param>
		/// <param name="type">Type.</param>
		/// <param name="isParamArray">Is parameter array</param>
		/// <param name="modifier">Modifier</param>
		/// <param name="hasDefaultValue">Has default value.</param>
		/// <param name="defaultValue">Default value.</param>
		public Parameter(RuntimeObject parent, string name, Types.TypeInfo type, bool isParamArray, ParameterModifier modifier, bool hasDefaultValue, object defaultValue) : base(parent, name, type)
		{
			// The base Variable constructor has already taken a data slot and added this parameter
			// to its scope before these properties are set.
			IsParamArray = isParamArray;
			Modifier = modifier;
			HasDefaultValue = hasDefaultValue;
			DefaultValue = defaultValue;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Parameter"/> class.
		/// </summary>
		/// <param name="parent">Parent.</param>
		/// <param name="name">Name.</param>
		/// <param name="type">Type.</param>
		/// <param name="isParamArray">Is parameter array</param>
		/// <param name="modifier">Modifier</param>
		/// <param name="hasDefaultValue">Has default value.</param>
		/// <param name="defaultValue">Default value.</param>
		public Parameter(RuntimeObject parent, string name, Type type, bool isParamArray = false, ParameterModifier modifier = ParameterModifier.None, bool hasDefaultValue = false, object defaultValue = null) : this(parent, name, parent.ToType(type), isParamArray, modifier, hasDefaultValue, defaultValue)
		{
		}
	}
	/// <summary>
	/// Methods extensions for parameters
	/// </summary>
	public static class ParameterMixins
	{
		/// <summary>
		/// Determines whether this list is the same parameters set as the specified other.
		/// </summary>
		/// <returns><c>true</c> if parameters are the same; otherwise, <c>false</c>.</returns>
		/// <param name="parameters">A list of parameters - the list that is compared against <paramref name="other"/>.</param>
		/// <param name="other">A list of parameters that is compared agains this <paramref name="parameters"/>.</param>
		public static bool IsSameParameters(this System.Collections.Generic.IList<Parameter> parameters, System.Collections.Generic.IList<Parameter> other)
		{
			if (other == null)
				return false;
			if (parameters.Count != other.Count)
				return false;
			for (int i = 0; i < parameters.Count; i++)
			{
				// Parameters are compared by position, type and modifier only. Names, default
				// values and the param-array flag are ignored, so (int a) and (int b) count as the
				// same.
				if (parameters[i].Type != other[i].Type || parameters[i].Modifier != other[i].Modifier)
					return false;
			}
			return true;
		}
	}
}

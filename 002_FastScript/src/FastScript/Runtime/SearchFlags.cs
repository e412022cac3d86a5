using System;

namespace FastScript.Runtime
{
	/// <summary>
	/// Flags that select the items a name search finds. The bits are those that the runtime's <c>Match</c> and
	/// <c>Find...Items</c> methods test; the other names are composites of them (or none) for the interpreter's searches.
	/// </summary>
	[Flags]
	public enum SearchFlags
	{
		/// <summary>Private members</summary>
		Private = 1,
		/// <summary>Protected members</summary>
		Protected = 2,
		/// <summary>Public members; internal members match as public</summary>
		Public = 4,
		/// <summary>Static members only</summary>
		Static = 8,
		/// <summary>Instance members only</summary>
		Instance = 16,
		/// <summary>Namespaces</summary>
		Namespace = 32,
		/// <summary>Types</summary>
		Type = 64,
		/// <summary>Members of types</summary>
		TypeMember = 128,
		/// <summary>Local variables, parameters, local constants and local functions</summary>
		MethodLocalItem = 256,
		/// <summary>Search also the base types</summary>
		BaseItems = 512,
		/// <summary>Items only this type sees: its private members, cleared when the search goes on to the base types</summary>
		ThisItems = Private,
		/// <summary>Search only the given object, not its parents</summary>
		ThisMemberOnly = 2048,
		/// <summary>Do not search past the enclosing method</summary>
		ThisMethodOnly = 4096,

		/// <summary>
		/// Internal and ProtectedInternal equal Public, matching the rule that internal members
		/// match as public.
		/// </summary>
		Internal = Public,
		ProtectedInternal = Public,
		AllModifiers = Private | Protected | Public,
		Members = TypeMember | Type,
		BaseTypes = BaseItems | ThisMemberOnly,
		Locals = MethodLocalItem,
		Parents = Namespace | Type | BaseItems,
		Variable = MethodLocalItem,
		OnlyVariables = MethodLocalItem,
		/// <summary>
		/// Several names share a value: TypeOrNamespace and Parents, and Variable, Locals and
		/// OnlyVariables. They cannot be separate switch cases, and ToString shows only one of each
		/// group.
		/// </summary>
		TypeOrNamespace = Namespace | Type | BaseItems,
		LocalModule = ThisMemberOnly,
		TypeNamespaceDefinitions = Namespace | Type | TypeMember,
		NamespaceBasedMembers = ThisMemberOnly | Namespace | Type | TypeMember,
		LocalBasedMembers = ThisMemberOnly | MethodLocalItem,
		ExistingName = ThisMemberOnly | Type | TypeMember,
		All = ThisMemberOnly | Namespace | Type | TypeMember | MethodLocalItem,
		/// <summary>
		/// These are zero, so OR-ing them adds no bits. A test such as (flags &amp; Strict) != 0 is
		/// always false.
		/// </summary>
		NoFullScope = 0,
		IgnoreAccess = 0,
		Strict = 0,
		ExcludeInnerTypes = 0
	}
}

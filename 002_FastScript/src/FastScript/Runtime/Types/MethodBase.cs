using System.Collections.Generic;

namespace FastScript.Runtime.Types
{
    /// <summary>
    /// A base class for methods.
    /// </summary>
    public abstract class MethodBase : ParameterizedMember
    {
        /// <summary>
        /// Gets the return type of this method.
        /// </summary>
        public abstract TypeInfo ReturnType { get; }

        /// <summary>
        /// Gets a value that indicates whether this instance is a generic method.
        /// </summary>
        public abstract bool IsGenericMethodDefinition { get; }

        /// <summary>
        /// Gets array of generic arguments that are defined in this method.
        /// </summary>
        public abstract TypeInfo[] GetGenericArguments();

        /// <summary>
        /// Gets a value that indicates whether this instance is a special method.
        /// </summary>
        public virtual bool IsSpecialName => false;
        /// <summary>
        /// Gets a value that indicates whether this method returns a <see cref="Void"/> type.
        /// </summary>
        public virtual bool IsVoid => ReturnType.IsVoid;

        /// <summary>
        /// With ThisMethodOnly set, the name search stops at this method's own scope and yields
        /// nothing from enclosing scopes.
        /// </summary>
        internal override IEnumerable<INamedItem> FindParentItems(string name, SearchFlags flags)
        {
            if ((flags & SearchFlags.ThisMethodOnly) != 0)
            {
                yield break;
            }
            foreach (var item in base.FindParentItems(name, flags))
            {
                yield return item;
            }
        }

        /// <summary>
        /// Checks run in a fixed order and the first mismatch decides the result. A method that
        /// differs in both return type and access reports ReturnTypesNotMatch.
        /// </summary>
        internal SignatureResult IsSameSignature(MethodBase other)
        {
            if (other == null) return SignatureResult.NotMatch;

            if (!IsSameParameters(other))
            {
                return SignatureResult.NotMatch;
            }

            if (ReturnType != other.ReturnType)
            {
                return SignatureResult.ReturnTypesNotMatch;
            }
            
            // Reached only when parameters and return type already agree.
            if (AccessModifiers != other.AccessModifiers)
            {
                return SignatureResult.AccessModifiersNotMatch;
            }
            
            return SignatureResult.Match;
        }

        /// <inheritdoc />
        public MethodBase(RuntimeObject parent) : base(parent)
        {
        }
    }
}

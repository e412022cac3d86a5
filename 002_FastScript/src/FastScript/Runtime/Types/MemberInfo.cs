/*
 * Base for members in the script type model. Subclasses supply name, declaring type and modifiers,
 * and this class derives the dotted full name, the modifier tests and the SearchFlags filters used
 * when members are looked up.
 */
using System.Collections.Generic;

namespace FastScript.Runtime.Types
{
    public abstract class MemberInfo : RuntimeObject, INamedItem
    {
        private string _fullName = null;

        public abstract string Name { get; }

        public abstract TypeInfo DeclaringType { get; }

        public Modifiers AccessModifiers => Modifiers & Modifiers.AccessModifiers;

        public bool IsAbstract => (Modifiers & Modifiers.Abstract) != 0;

        public bool IsStatic => (Modifiers & Modifiers.Static) != 0;

        public abstract Modifiers Modifiers { get; }

        /// <summary>
        /// Computed on first use and cached in _fullName.
        /// </summary>
        public virtual string FullName => _fullName ?? (_fullName = GetFullName());

        /// <summary>
        /// Prepends each ancestor that has a non-empty name, e.g. member "M" under "B" under "A"
        /// gives "A.B.M", while unnamed ancestors add nothing.
        /// </summary>
        private string GetFullName()
        {
            var result = Name;
            for (var parent = Parent; parent != null; parent = parent.Parent)
            {
                var item = parent as INamedItem;
                if (item != null && !string.IsNullOrEmpty(item.Name))
                {
                    result = item.Name + "." + result;
                }
            }
            return result;
        }

        internal override IEnumerable<INamedItem> FindParentItems(string name, SearchFlags flags)
        {
            // A search that starts from a static member looks only at static items of its parents,
            // since no instance is available there.
            if (IsStatic)
            {
                flags &= ~SearchFlags.Instance;
                flags |= SearchFlags.Static;
            }

            foreach (var item in base.FindParentItems(name, flags))
            {
                yield return item;
            }
        }

        internal bool MatchAccessModifiers(SearchFlags flags)
        {
            // When no access flags are requested, every member matches.
            if ((flags & SearchFlags.AllModifiers) == 0)
            {
                return true;
            }

            var value = Modifiers & Modifiers.AccessModifiers;
            // A member with no access modifier counts as private.
            if (value == 0)
            {
                value = Modifiers.Private;
            }

            // Any set that contains Internal, protected internal included, is treated as public.
            if ((value & Modifiers.Internal) != 0)
            {
                value = Modifiers.Public;
            }

            // After that normalisation, a set holding more than one access bit without Internal
            // equals none of the three values and returns false.
            if ((value == Modifiers.Private && (flags & SearchFlags.Private) != 0) ||
                (value == Modifiers.Protected && (flags & SearchFlags.Protected) != 0) ||
                (value == Modifiers.Public && (flags & SearchFlags.Public) != 0))
            {
                return true;
            }

            return false;
        }

        internal bool MatchStaticModifiers(SearchFlags flags)
        {
            var matchStatic = (flags & SearchFlags.Static) != 0;
            var matchInstance = (flags & SearchFlags.Instance) != 0;

            // When neither static nor instance is requested, both kinds match.
            if (!matchInstance && !matchStatic)
            {
                return true;
            }

            return IsStatic ? matchStatic : matchInstance;
        }

        internal override bool Match(SearchFlags flags)
        {
            // Every TypeMember bit must be present in flags, and then both modifier filters must
            // pass.
            return (flags & SearchFlags.TypeMember) == SearchFlags.TypeMember &&
                MatchAccessModifiers(flags) &&
                MatchStaticModifiers(flags);
        }

        /// <summary>
        /// Two members count as the same when they have the exact same runtime class and equal
        /// names; parameters are not compared.
        /// </summary>
        internal virtual bool IsSame(MemberInfo other)
        {
            if (other == null)
            {
                return false;
            }

            if (other.GetType() != GetType())
            {
                return false;
            }

            return Name == other.Name;
        }
        
        public MemberInfo(RuntimeObject parent) : base(parent)
        {
        }
    }
}

using System;

namespace Jalrelix.Utility
{
    /// <summary>
    /// Base class for objects with value equality. Equals here only checks that the other object
    /// is not null and has the same runtime type, so a subclass calls base.Equals first and may
    /// then cast the argument safely and compare its own fields.
    /// </summary>
    [Serializable]
    public abstract class TestableForEquality
    {
        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(obj, null))
            {
                return false;
            }
            return GetType() == obj.GetType();
        }

        /// <summary>
        /// The type-level hash, matching Equals; subclasses mix in their own fields.
        /// </summary>
        public override int GetHashCode()
        {
            return GetType().FullName.GetHashCode();
        }
    }
}

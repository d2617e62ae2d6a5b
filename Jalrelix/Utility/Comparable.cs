using System;

namespace Jalrelix.Utility
{
    /// <summary>
    /// Base class for objects that are ordered and compared by value. Equality and hashing go
    /// through CompareTo (== stays reference equality), so a subclass only overrides CompareTo (and
    /// GetHashCode to match). A subclass calls base.CompareTo first and compares its own fields
    /// only when that returns 0, i.e. when both objects are of the same type.
    /// </summary>
    [Serializable]
    public abstract class Comparable : IComparable
    {
        #region IComparable Members

        /// <summary>
        /// Compares on the type level: null sorts first, objects of different types are ordered
        /// by their type names, and objects of the same type compare as 0.
        /// </summary>
        public virtual int CompareTo(object obj)
        {
            return ComparableMethods.CompareBase(this, obj);
        }

        #endregion

        #region Equality

        /// <summary>
        /// Two objects are equal when CompareTo returns 0.
        /// </summary>
        public override bool Equals(object obj)
        {
            return CompareTo(obj) == 0;
        }

        /// <summary>
        /// The type-level hash; subclasses mix in the fields their CompareTo compares.
        /// </summary>
        public override int GetHashCode()
        {
            return GetType().FullName.GetHashCode();
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;

namespace Jalrelix.Utility
{
    /// <summary>
    /// A list ordered and compared by value: first on the type level, then item by item
    /// (lexicographically), a shorter list sorting before a longer one that starts with it.
    /// Equality and hashing follow the items, so equal lists can serve as dictionary keys.
    /// Subclasses call base.CompareTo first and go on with their own fields when it returns 0.
    /// </summary>
    [Serializable]
    public class ComparableList<T> : List<T>, IComparable
    {
        public ComparableList()
        {
        }

        #region IComparable Members

        public virtual int CompareTo(object obj)
        {
            int result = ComparableMethods.CompareBase(this, obj);
            if (result != 0)
            {
                return result;
            }
            return CollectionMethods.Compare<T>(this, (ComparableList<T>)obj);
        }

        #endregion

        #region Equality

        /// <summary>
        /// Equal when CompareTo returns 0, so the fields a subclass compares count as well.
        /// </summary>
        public override bool Equals(object obj)
        {
            return CompareTo(obj) == 0;
        }

        /// <summary>
        /// Built from the type and the items in order, to match Equals.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = GetType().FullName.GetHashCode();
            unchecked
            {
                foreach (T item in this)
                {
                    hash = hash * 31 + ObjectMethods.SafeHash(item);
                }
            }
            return hash;
        }

        #endregion
    }
}

using System;
using System.Collections;
using System.Collections.Generic;

namespace Jalrelix.Utility
{
    /// <summary>
    /// A set with value semantics: two sets are equal when they hold the same items, whatever
    /// the order, so a set can serve as a dictionary key or as an item of another set.
    /// Enumeration keeps the order in which the items were first added, so output built by
    /// enumerating a set is the same on every run.
    /// </summary>
    [Serializable]
    public class Set<T> : IEnumerable<T>
    {
        #region Data members

        private List<T> m_items = new List<T>();
        private HashSet<T> m_index = new HashSet<T>();

        #endregion

        #region Constructors

        public Set()
        {
        }

        #endregion

        #region Access

        public int Count
        {
            get { return m_items.Count; }
        }

        public bool IsEmpty
        {
            get { return m_items.Count == 0; }
        }

        public virtual bool Contains(T item)
        {
            return m_index.Contains(item);
        }

        /// <summary>
        /// True when every item of this set is also in other.
        /// </summary>
        public bool IsSubsetOf(IEnumerable<T> other)
        {
            Set<T> otherSet = other as Set<T>;
            if (otherSet == null)
            {
                otherSet = new Set<T>();
                otherSet.AddRange(other);
            }
            foreach (T item in m_items)
            {
                if (!otherSet.Contains(item))
                {
                    return false;
                }
            }
            return true;
        }

        #endregion

        #region Changes

        /// <summary>
        /// Adds the item unless it is already in the set; returns true when it was added.
        /// </summary>
        public virtual bool Add(T item)
        {
            if (!m_index.Add(item))
            {
                return false;
            }
            m_items.Add(item);
            return true;
        }

        /// <summary>
        /// Adds each item through Add; returns true when at least one was added.
        /// </summary>
        public virtual bool AddRange(IEnumerable<T> items)
        {
            bool hasChanged = false;
            // A null sequence counts as empty, as callers pass null for "none".
            if (items == null)
            {
                return false;
            }
            foreach (T item in items)
            {
                hasChanged |= Add(item);
            }
            return hasChanged;
        }

        public virtual void Remove(T item)
        {
            if (m_index.Remove(item))
            {
                m_items.Remove(item);
            }
        }

        public virtual void RemoveRange(IEnumerable<T> items)
        {
            // The items are copied first, so a set can be removed from itself.
            foreach (T item in new List<T>(items))
            {
                Remove(item);
            }
        }

        public virtual void Clear()
        {
            m_items.Clear();
            m_index.Clear();
        }

        #endregion

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region Equality

        /// <summary>
        /// Equal when obj is a set holding the same items; the order does not matter.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(this, obj))
            {
                return true;
            }
            Set<T> other = obj as Set<T>;
            if (other == null || other.Count != Count)
            {
                return false;
            }
            foreach (T item in m_items)
            {
                if (!other.m_index.Contains(item))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Order-independent, to match Equals.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            unchecked
            {
                foreach (T item in m_items)
                {
                    hash += ObjectMethods.SafeHash(item);
                }
            }
            return hash ^ m_items.Count;
        }

        #endregion
    }
}

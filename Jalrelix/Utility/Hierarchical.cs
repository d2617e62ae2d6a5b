/*
 * Nodes of a tree or lattice where each node records its parents, its children and a precomputed
 * set of ancestors. The links are made once, in the constructor: the new node registers with each
 * parent and copies that parent's ancestors. Ancestor checks are therefore set lookups, while
 * descendants are gathered by recursion on every call. Each node also holds a key/value property
 * bag that can be looked up through the parents.
 */
using System;
using System.Collections.Generic;
using Jalrelix.Utility;

namespace Jalrelix.Utility
{
    /// <summary>
    /// This class track relations in a hierarchy. This can be used to form either a tree or a lattice.
    /// Because every node keeps track of descendants, it is much faster to search for relations between the
    /// objects. The drawback is that one has to embed the logic for creating a hierarchy into the
    /// constructor and destructor.
    /// </summary>
    [Serializable]
    public class Hierarchical<T> : ComparableWithId, IHierarchical<T> where T : Hierarchical<T>
    {
        /// <summary>
        /// The cast picks the IEnumerable constructor, so a node with no parents is a root.
        /// </summary>
        public Hierarchical() : this((IEnumerable<T>)null) { }
        public Hierarchical(T parent) : this(parent == null ? null : new T[] { parent }) { }

        private List<T> m_parents = new List<T>();
        private List<T> m_children = new List<T>();
        private Set<T> m_ancestors = new Set<T>();
        private Dictionary<object, object> m_properties = new Dictionary<object, object>();

        /// <summary>
        /// Parents must be fully built first, because their ancestor sets are copied here and never
        /// updated. For example, with root R, A built with parent R and B built with parent A, B's
        /// ancestors are {R, A}. The cast of this to T requires the runtime object to be a T.
        /// </summary>
        public Hierarchical(IEnumerable<T> parents)
        {
            if (parents != null)
            {
                m_parents.AddRange(parents);

                foreach (T p in parents)
                {
                    p.RegisterChild((T)this);
                    m_ancestors.AddRange(p.m_ancestors);
                    m_ancestors.Add(p);
                }
            }
        }

        /// <summary>
        /// THis should never be called directly, only from constructors
        /// </summary>
        public void RegisterChild(T child)
        {
            m_children.Add(child);
        }

        public IEnumerable<T> Parents
        {
            get { return m_parents; }
        }

        /// <summary>
        /// Returns the first parent in constructor order, or null for a root. Any other parents of
        /// a lattice node are ignored.
        /// </summary>
        public T Parent
        {
            get
            {
                if (m_parents.Count > 0)
                {
                    return m_parents[0];
                }
                else
                {
                    return null;
                }
            }
        }

        public IEnumerable<T> Children
        {
            get { return m_children; }
        }

        public bool HasChildren
        {
            get { return !(m_children.Count == 0); }
        }

        public IEnumerable<T> Ancestors
        {
            get { return m_ancestors; }
        }

        public IEnumerable<T> AncestorsAndThis
        {
            get 
            {
                Set<T> result = new Set<T>();
                result.AddRange(Ancestors);
                result.Add((T)this);
                return result;
            }
        }

        /// <summary>
        /// Rebuilt recursively on each call, covering the whole subtree. The Set keeps one copy of
        /// a node that is reached through two parents in a lattice.
        /// </summary>
        public IEnumerable<T> Descendants
        {
            get
            {
                Set<T> result = new Set<T>();

                foreach (Hierarchical<T> child in m_children)
                {
                    result.Add((T)child);
                    result.AddRange(child.Descendants);
                }

                return result;
            }
        }



        public IEnumerable<T> DescendantsAndThis
        {
            get { 
                Set<T> result = new Set<T>();
                result.Add((T)this);
                foreach (T child in m_children)
                {
                    result.AddRange(child.DescendantsAndThis);
                }

                return result;
            }
        }

        /// <summary>
        /// Because IsAncestor also accepts the node itself, a node counts as its own descendant.
        /// </summary>
        public bool IsDescendant(T descendant)
        {
            return descendant.IsAncestor((T)this);
        }

        /// <summary>
        /// Tests the node itself and then the ancestor set, so x.IsAncestor(x) is true.
        /// </summary>
        public bool IsAncestor(T ancestor)
        {
            return ancestor.Equals(this) || m_ancestors.Contains(ancestor);
        }

        #region Rest

        /// <summary>
        /// A null value removes the key rather than storing null, so Property and the inherited
        /// lookups treat null and absent the same.
        /// </summary>
        public void SetProperty(object key, object value)
        {
            if (value == null)
            {
                if (m_properties.ContainsKey(key))
                {
                    m_properties.Remove(key);
                }
            }
            else
            {
                m_properties[key] = value;
            }
        }

        public object Property(object key)
        {
            object value = null;
            m_properties.TryGetValue(key, out value);
            return value;
        }

        /// <summary>
        /// Traverses the tree upwards and finds the most specific value for a given key
        /// </summary>
        public IEnumerable<object> InheritedProperties(object key)
        {
            List<object> result = new List<object>();
            object value = null;
            m_properties.TryGetValue(key, out value);
            if (value != null)
            {
                result.Add(value);
            }
            else
            {
                foreach (T parent in m_parents)
                {
                    Hierarchical<T> h = (Hierarchical<T>)parent;
                    result.AddRange(h.InheritedProperties(key));
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the node's own value, or the first one found searching parents depth-first in
        /// constructor order, or null if none is found.
        /// </summary>
        public object InheritedProperty(object key)
        {
            foreach (object property in InheritedProperties(key))
            {
                return property;
            }

            return null;
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using Jalrelix.Utility;

namespace Jalrelix.MDXAlgebra
{
    // We don't care whether hierarchies are combined with their dimensionDescs.
    // The important thing is that you can get from a LevelDesc to its dimension
    // and its hierarchy.
    public class MDXLevelDesc
    {
        #region members

        private MDXLevelDesc m_parent;
        private string m_name;
        private List<MDXLevelDesc> m_children = new List<MDXLevelDesc>();

        #endregion

        #region constructors.

        /// <summary>
        /// A level adds itself to its parent's children on construction, so the tree is built only
        /// through constructors. A null parent makes this node a root.
        /// </summary>
        protected MDXLevelDesc(string name, MDXLevelDesc parent)
        {
            m_name = name;
            m_parent = parent;
            if (m_parent != null)
                m_parent.m_children.Add(this);
        }

        #endregion

        #region properties

        // Every level is part of a dimension (hierarchy). The "parent" in this
        // case is either a dimension or a level. If it is a level then keep going
        // up until the parent is no longer a level.
        public MDXDimensionDesc DimensionDesc
        {
            // Only a root is treated as a dimension. A root that is not an MDXDimensionDesc makes
            // this cast throw.
            get
            {
                // Find the dimension by looking for the top level that is not a level.
                if (m_parent == null)
                    return (MDXDimensionDesc)this;
                else
                    return m_parent.DimensionDesc;
            }
        }

        // This method assumes that the purpose is to find the hierarchy of the dimension in question.
        public MDXHierarchyDesc HierarchyDesc
        {
            // This returns the nearest MDXHierarchyDesc at or above this node, or null when none
            // sits on the path to the root.
            get
            {
                if (this is MDXHierarchyDesc)
                    return (MDXHierarchyDesc)this;
                if (Parent == null)
                    return null;
                return Parent.HierarchyDesc;
            }
        }

        public MDXLevelDesc Parent { get { return m_parent; } }
        public IEnumerable<MDXLevelDesc> Children { get { return m_children; } }
        public string Name { get { return m_name; } }

       /// <summary>
       /// The list is ordered root first and this node last. It is rebuilt on every call, so the
       /// cost grows with depth.
       /// </summary>
       public IEnumerable<MDXLevelDesc> AncestorsAndThis 
        { 
            get 
            {
                List<MDXLevelDesc> smallList = new List<MDXLevelDesc>();
                smallList.Add(this);
                if (m_parent == null)
                    return smallList;
                return CollectionMethods.Union(m_parent.AncestorsAndThis, smallList);
            } 
        }

        #endregion

        #region non-virtual methods

        /// <summary>
        /// The result is the deeper of two levels on the same ancestor chain. It is null when the
        /// levels belong to different dimensions or sit on separate branches.
        /// </summary>
        public MDXLevelDesc Unify(MDXLevelDesc levelDesc)
        {
            if (levelDesc.DimensionDesc != this.DimensionDesc)
                return null;
            if (this.AncestorsAndThis.Contains(levelDesc))
               return this;
            if (levelDesc.AncestorsAndThis.Contains(this))
                return levelDesc;
            return null;
        }

        /// <summary>
        /// Subclasses must override this, because Find and the member-level matching rely on
        /// ToString.
        /// </summary>
        public override string ToString()
        {
            throw new ApplicationException("Should not be called.");
        }

        #endregion

        #region static methods

        /// <summary>
        /// One entry is added per level, so duplicates stay in the list. It is not a set of
        /// distinct dimensions.
        /// </summary>
        public static IEnumerable<MDXDimensionDesc> DimensionDescs(IEnumerable<MDXLevelDesc> levels)
        {
            List<MDXDimensionDesc> dimensionDescs = new List<MDXDimensionDesc>();
            foreach (MDXLevelDesc level in levels)
                dimensionDescs.Add(level.DimensionDesc);
            return dimensionDescs;
        }

        /// <summary>
        /// The result keeps the order of the names in exprsString. Any unknown name throws instead
        /// of being skipped.
        /// </summary>
        public static IEnumerable<MDXLevelDesc> GetByExpressionStrings(IEnumerable<MDXLevelDesc> levelDescs, string exprsString)
        {
            IEnumerable<string> levelExprStrings = StringMethods.SplitNames(exprsString);
            List<MDXLevelDesc> resultDesc = new List<MDXLevelDesc>();
            foreach (string expr in levelExprStrings)
            {
                MDXLevelDesc memberDescriptor = Get(levelDescs, expr);
                resultDesc.Add(memberDescriptor);
            }
            return resultDesc;
        }

        // Searches and returns a level description equal to expr
        private static MDXLevelDesc Get(IEnumerable<MDXLevelDesc> levelDescs, string expr)
        {
            MDXLevelDesc result = Find(levelDescs, expr);
            if (result == null)
                throw new ArgumentException("Could not find level '" + expr + "'.", "expr");
            return result;
        }

        private static MDXLevelDesc Find(IEnumerable<MDXLevelDesc> levelDescs, string expr)
        {
            foreach (MDXLevelDesc level in levelDescs)
            {
                // The match is on exact text, including case and brackets.
                if (level.ToString().Equals(expr))
                    return level;
            }
            return null;
        }

        /// <summary>
        /// This returns the first level in freeLevels that belongs to the dimension, or null when
        /// none does.
        /// </summary>
        public static MDXLevelDesc FindByDim(IEnumerable<MDXLevelDesc> freeLevels, MDXDimensionDesc mDXDimensionDesc)
        {
            foreach (MDXLevelDesc levelDesc in freeLevels)
            {
                if (levelDesc.DimensionDesc.Equals(mDXDimensionDesc))
                    return levelDesc;
            }
            return null;
        }

        #endregion
    }
}

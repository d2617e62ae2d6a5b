using System;
using System.Collections.Generic;
using Jalrelix.Logic;
using Jalrelix.MDXAlgebra;
using Jalrelix.Utility;

namespace Jalrelix.DatabaseConversion
{
    /// <remarks>
    /// Whenever the free variable of a term is mapped onto multiple MDX levels, we hold the resulting
    /// cross-product of tuples (sets of members) in an MDXLevelConstraint.  An MDXLevelConstraint
    /// can be solved independently by MDX, and (usually) has one or more free variables.  
    /// Each level (i.e. set of members) in the MDXLevelConstraint is associated with a single free variable.
    ///
    /// For (reasonably large) intermediate expansions of a term, we construct an MDXLevelConstraint
    /// and the free variables are associated with more than one level but only one free variable.
    /// This is necessary because we cannot combine the results of arbitrary MDXLevelConstraints in memory.
    /// However, since the results of an MDXLevelConstraint can be projected onto any subset of the levels
    /// in the constraint, at query time we decide to select the lowest level that is required for solving
    /// across all free variables.  To this end, we can use the properties of the ProoftoMDXAlgorith, namely,
    /// that for intermediate terms, we reuse free variables between constraints.
    /// For example, the intermediate term [df4,xg2->(df1->df2&df3)] expands to a cross-product of
    /// [df4] * [df1=1,g2] and [df1=1] * [df2] and [df1=1] * [df3].  The level constraint in MDX
    /// for the first cross-product will have two levels, [df1=1] and [g2] and one free variable [df4].
    /// The level constraints for the second and third cross-products are [df1=1] and [df2] or [df3].
    /// Since we never reuse free variables other than the ones used in the above natural join, we know that
    /// we must project onto the [df1=1] for consistency.  MDX will compute [df4,df1=1,g2], [df1=1,df2] and
    /// [df1=1,df3].  It is relatively straightforward to project onto [df1=1] in MDX because it has a
    /// distinct parent-child hierarchy.
    /// 
    /// When free variables are associated with multiple levels but only one free variable
    /// MDXLevelConstraint keeps track of levels associated with the free variable prior to 
    /// merging multiple free variables into one.  This information is used when query time when
    /// projecting onto lower levels to assert additional constraints.
    /// </remarks>
    public class MDXLevelConstraint
    {
        #region Fields

        /// <summary>
        /// Maintain a list of MDXLevelDescs used to describe free variables (referents).
        /// </summary>
        private List<MDXLevelDesc> m_levels = new List<MDXLevelDesc>();
        /// <summary>
        /// Maintain a mapping between a free variable (referent) and index positions in m_levels
        /// to get the members that correspond to the free variable.  
        /// A referent may be associated with multiple levels.
        /// </summary>
        private Dictionary<Referent, List<int>> m_referentToDims = new Dictionary<Referent, List<int>>();
        /// <summary>
        /// If a freevariable(referent) is merged with one or more other free variables, this records
        /// the original levels associated prior to the merge.  This is used at query time when
        /// projecting onto lower levels.
        /// </summary>
        private Dictionary<Referent, List<MDXLevelDesc>> m_referentToOriginalLevels
            = new Dictionary<Referent, List<MDXLevelDesc>>();

        #endregion

        #region Constructor

        public MDXLevelConstraint()
            : this(new MDXLevelDesc[0], new Dictionary<Referent, List<int>>(), new Dictionary<Referent, List<MDXLevelDesc>>())
        {
            
        }

        public MDXLevelConstraint(MDXLevelDesc level, Referent referent)
            : this(new[] { level }, referent)
        { }

        /// <summary>
        /// Each level gets the index of its position, so a constraint built from three levels maps
        /// the referent to [0, 1, 2]. The levels are also kept as the referent's original levels
        /// for later projection onto lower levels.
        /// </summary>
        public MDXLevelConstraint(IEnumerable<MDXLevelDesc> levels, Referent referent)
        {
            // levels is enumerated three times here, so it has to yield the same sequence each
            // time.
            m_levels.AddRange(levels);
            var referentDims = new List<int>();
            int i = 0;
            foreach (var levelDesc in levels)
            {
                referentDims.Add(i);
                i++;
            }
            m_referentToDims[referent] = referentDims;

            m_referentToOriginalLevels[referent] = new List<MDXLevelDesc>(levels);

            DebugAssertValid();
        }

        private MDXLevelConstraint(IEnumerable<MDXLevelDesc> levels,
            IDictionary<Referent, List<int>> referentToDims)
            : this(levels, referentToDims, new Dictionary<Referent, List<MDXLevelDesc>>())
        {
        }

        /// <summary>
        /// The dictionaries are copied entry by entry, but the index lists and level lists are
        /// shared with the caller's dictionaries rather than cloned.
        /// </summary>
        private MDXLevelConstraint(IEnumerable<MDXLevelDesc> levels,
            IDictionary<Referent, List<int>> referentToDims,
            IDictionary<Referent, List<MDXLevelDesc>> referentToOriginalLevels)
        {
            m_levels.AddRange(levels);
            m_referentToDims.AddRange<Referent, List<int>>(referentToDims);
            m_referentToOriginalLevels.AddRange<Referent, List<MDXLevelDesc>>(referentToOriginalLevels);
            DebugAssertValid();
        }

        private void DebugAssertValid()
        {
            foreach (var referent in m_referentToDims.Keys)
            {
                foreach (var levelIndex in m_referentToDims[referent])
                {
                }
            }
        }

    #endregion

        #region Public Properties

        public IList<MDXLevelDesc> Levels
        {
            get { return m_levels; }
        }

        public IDictionary<Referent, List<int>> ReferentToDims
        {
            get { return m_referentToDims; }
        }

        /// <summary>
        /// Each level that at least one referent points to, counted once even when several
        /// referents share it.
        /// </summary>
        private IEnumerable<MDXLevelDesc> ActiveLevels
        {
            get
            {
                Set<MDXLevelDesc> dims = new Set<MDXLevelDesc>();
                foreach (var indices in m_referentToDims.Values)
                {
                    foreach (var index in indices)
                    {
                        dims.Add(m_levels[index]);
                    }
                }
                return dims;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Throws if the referent has no entry in this constraint. The levels are returned in the
        /// order of the referent's index list.
        /// </summary>
        public IList<MDXLevelDesc> ReferentLevels(Referent referent)
        {
            var levels = new List<MDXLevelDesc>();
            foreach (var index in m_referentToDims[referent])
            {
                levels.Add(m_levels[index]);
            }
            return levels;
        }

        /// <summary>
        /// Returns the stored list itself, so a caller that changes it changes this constraint too.
        /// </summary>
        public IList<MDXLevelDesc> OriginalLevels(Referent referent)
        {
            return m_referentToOriginalLevels[referent];
        }

        /// <summary>
        /// Create a copy of specified constraint but with new free variable reusing the
        /// dimensions from the specified source free variables.
        /// This is used by MDXTranslator when a term requires a free variable that is not
        /// in the source proof, e.g. [-a] for proof [a].
        /// </summary>
        /// <param name="sourceConstraint">The constraint to use for the new constraint.</param>
        /// <param name="sourceReferents">The free variables in the constraint to copy into the new constraint.</param>
        /// <param name="referent">The new free variable.</param>
        /// <returns></returns>
        public static MDXLevelConstraint AddDependentReferent(MDXLevelConstraint sourceConstraint,
            Set<Referent> sourceReferents, Referent referent)
        {
            // The new referent gets the union of the source referents' level indices, with
            // duplicates skipped. For example, sources mapped to [0, 1] and [1, 2] give [0, 1, 2].
            // The levels are reused unchanged, and the new referent has no entry in the original
            // levels.
            var util = new Dictionary<Referent, List<int>>();
            util.AddRange(sourceConstraint.ReferentToDims);
            var referents = ReferentDims(sourceConstraint, sourceReferents);
            util[referent] = referents;
            return new
                    MDXLevelConstraint(sourceConstraint.Levels, util);
        }

        /// <summary>
        /// Every source referent must be present in the constraint, or the dictionary lookup
        /// throws.
        /// </summary>
        private static List<int> ReferentDims(MDXLevelConstraint sourceConstraint, Set<Referent> freeReferents)
        {
            var referentDims = new List<int>();
            foreach (var freeReferent in freeReferents)
            {
                referentDims.AddIfNotPresent(sourceConstraint.ReferentToDims[freeReferent]);
            }
            return referentDims;
        }

        /// <summary>
        /// Unify two constraints such that when we create a sparse cross-product, constraint2 shares
        /// common free variables with constraint1.  This is necessary for forming local cross-products
        /// in MDX while maintaining sound semantics.
        /// </summary>
        /// <param name="constraint1">The real-hand side constraint.</param>
        /// <param name="constraint2">the left-hand side constraint</param>
        /// <returns>A new constraint resulting from the unification or null if it cannot be unified.
        /// 
            /// </returns>
        public static MDXLevelConstraint Unify(MDXLevelConstraint constraint1, MDXLevelConstraint constraint2)
        {
            // constraint2's indices are shifted by constraint1's level count so both index into
            // one combined list. For example, with 2 levels in constraint1, constraint2's [0, 1]
            // becomes [2, 3].
            var levels = new List<MDXLevelDesc>();
            var referentToDim1 = constraint1.m_referentToDims;
            levels.AddRange(constraint1.m_levels);

            var referentToDim2 = AddToDimIndex(constraint2.m_referentToDims, levels.Count);
            levels.AddRange(constraint2.m_levels);

            // Each pass makes at most one merge and then starts over, because removing a level
            // shifts every later index. The loop ends when a full pass finds nothing to merge.
            bool referentChange = true;
            while (referentChange)
            {
                referentChange = false;
                for (int i = 0; i < levels.Count; i++)
                {
                    for (int j = i + 1; j < levels.Count; j++)
                    {
                        // A non-null result from levels[i].Unify means the two levels can be
                        // merged. The merged level takes slot i, j is removed, and both maps are
                        // renumbered together so they stay consistent with the list.
                        var unifiedDim = levels[i].Unify(levels[j]);
                        if (unifiedDim != null)
                        {
                            levels[i] = unifiedDim;
                            levels.RemoveAt(j);

                            referentToDim1 = ReplaceDimAndRemove(referentToDim1, j, i);
                            referentToDim2 = ReplaceDimAndRemove(referentToDim2, j, i);
                            referentChange = true;
                            break;
                        }
                    }
                    if (referentChange)
                    {
                        break;
                    }
                }

                // A referent present on both sides must map to the same number of levels, position
                // by position. A length mismatch, or a pair of levels that cannot be unified,
                // makes the whole unification return null.
                foreach (var referent in referentToDim1.Keys.Intersect(referentToDim2.Keys))
                {
                    var dim1 = referentToDim1[referent];
                    var dim2 = referentToDim2[referent];
                    if (dim1.Count != dim2.Count)
                        return null;

                    for (int i = 0; i < dim1.Count; i++)
                    {
                        int d1 = dim1[i];
                        int d2 = dim2[i];
                        if (d1 != d2)
                        {
                            var dim = levels[d1].Unify(levels[d2]);
                            if (dim == null)
                                return null;
                            levels[d1] = dim;

                            // d2 is removed and d1 kept. Indices above d2 move down by one, and
                            // the maps are renumbered before the next pass uses them.
                            levels.RemoveAt(d2);

                            referentToDim1 = ReplaceDimAndRemove(referentToDim1, d2, d1);
                            referentToDim2 = ReplaceDimAndRemove(referentToDim2, d2, d1);
                            referentChange = true;
                            break;
                        }

                    }
                    if (referentChange)
                    {
                        break;
                    }
                }
            }

            // For a shared referent, the entry from constraint2 overwrites the one from
            // constraint1. By this point both sides agree on its indices, unless the last pass
            // merged a level before the shared-referent check ran.
            var referentToDim = new Dictionary<Referent, List<int>>();
            referentToDim.AddRange(referentToDim1);
            referentToDim.AddRange(referentToDim2);
            return new MDXLevelConstraint(levels, referentToDim,
                CombineOriginalLevels(constraint1, constraint2));
        }

        /// <summary>
        /// How an original-levels entry present on both sides is resolved depends on the Union
        /// helper, not on this code.
        /// </summary>
        private static IDictionary<Referent, List<MDXLevelDesc>> CombineOriginalLevels(MDXLevelConstraint constraint1, MDXLevelConstraint constraint2)
        {
            return constraint1.m_referentToOriginalLevels.Union(constraint2.m_referentToOriginalLevels);
        }

        /// <summary>
        /// Unify two constraints such that we do single referent substitution as the result
        /// of multidimensional joins of these constraint.
        /// </summary>
        /// <param name="constraint1">A constraint.</param>
        /// <param name="constraint2">A constraint.</param>
        /// <returns>A new constraint resulting from the unification.</returns>
        public static MDXLevelConstraint UnifyOnDims(MDXLevelConstraint constraint1, MDXLevelConstraint constraint2)
        {
            var levels = new List<MDXLevelDesc>();
            var referentToDim1 = constraint1.m_referentToDims;
            levels.AddRange(constraint1.m_levels);

            var referentToDim2 = AddToDimIndex(constraint2.m_referentToDims, levels.Count);
            levels.AddRange(constraint2.m_levels);

            bool referentChange = true;
            while (referentChange)
            {
                referentChange = false;
                for (int i = 0; i < levels.Count; i++)
                {
                    for (int j = i + 1; j < levels.Count; j++)
                    {
                        var unifiedDim = levels[i].Unify(levels[j]);
                        if (unifiedDim != null)
                        {
                            levels[i] = unifiedDim;
                            levels.RemoveAt(j);

                            referentToDim1 = ReplaceDimAndRemove(referentToDim1, j, i);
                            referentToDim2 = ReplaceDimAndRemove(referentToDim2, j, i);
                            referentChange = true;
                            break;
                        }
                    }
                    if (referentChange)
                    {
                        break;
                    }
                }

            }

            var referentToDim = new Dictionary<Referent, List<int>>();
            referentToDim.AddRange(referentToDim1);
            referentToDim.AddRange(referentToDim2);
            return new MDXLevelConstraint(levels, referentToDim, CombineOriginalLevels(constraint1, constraint2));
        }

        /// <summary>
        /// Replace one index with another and remove the old index. 
        /// Decrement any other indices as appropriate. 
        /// </summary>
        /// <param name="referentToDim"></param>
        /// <param name="oldDim"></param>
        /// <param name="newDim"></param>
        /// <returns></returns>
        private static Dictionary<Referent, List<int>> ReplaceDimAndRemove(
            Dictionary<Referent, List<int>> referentToDim, int oldDim, int newDim)
        {
            var refToDim = new Dictionary<Referent, List<int>>();
            foreach (var referent in referentToDim.Keys)
            {
                refToDim[referent] = referentToDim[referent].ReplaceAll(oldDim, newDim);
            }
            // now decrement dims that were greater than oldDim.
            foreach (var referent in referentToDim.Keys)
            {
                var dims = new List<int>();
                foreach (int dim in refToDim[referent])
                {
                    // oldDim itself no longer appears after the replacement, so the else branch
                    // only sees indices above it or the already-shifted ones.
                    if (dim < oldDim)
                        dims.Add(dim);
                    else
                        dims.Add(dim - 1);
                }
                refToDim[referent] = dims;
            }
            return refToDim;
        }

        /// <summary>
        /// Offsets every index by increment so a second constraint's levels can be appended after
        /// the first's. The original map is left unchanged.
        /// </summary>
        private static Dictionary<Referent, List<int>> AddToDimIndex(
            Dictionary<Referent, List<int>> referentToDim, int increment)
        {
            var refToDim = new Dictionary<Referent, List<int>>();
            foreach (var referent in referentToDim.Keys)
            {
                var dims = new List<int>();
                foreach (int dim in referentToDim[referent])
                {
                    dims.Add(dim + increment);
                }
                refToDim[referent] = dims;
            }
            return refToDim;
        }

        /// <summary>
        /// Renames one referent in both maps while keeping its levels and indices. If newReferent
        /// already has an entry, the order of the keys decides which entry wins.
        /// </summary>
        public MDXLevelConstraint Replace(Referent oldReferent, Referent newReferent)
        {
            var refToDim = new Dictionary<Referent, List<int>>();
            foreach (var referent in m_referentToDims.Keys)
            {
                if(referent.Equals(oldReferent))
                    refToDim[newReferent] = m_referentToDims[referent];
                else
                    refToDim[referent] = m_referentToDims[referent];
            }

            var refToOrigDim = new Dictionary<Referent, List<MDXLevelDesc>>();
            foreach (var referent in m_referentToOriginalLevels.Keys)
            {
                if(referent.Equals(oldReferent))
                    refToOrigDim[newReferent] = m_referentToOriginalLevels[referent];
                else
                    refToOrigDim[referent] = m_referentToOriginalLevels[referent];
            }

            return new MDXLevelConstraint(m_levels, refToDim, refToOrigDim);
        }

        /// <summary>
        /// If any of the dims are members, convert them to dimensions.
        /// </summary>
        /// <returns></returns>
        public MDXLevelConstraint RaiseToDims()
        {
            return new MDXLevelConstraint(MDXLevelDesc.DimensionDescs(Levels).Cast<MDXDimensionDesc, MDXLevelDesc>(null), m_referentToDims, m_referentToOriginalLevels);
        }
        #endregion
    }
}

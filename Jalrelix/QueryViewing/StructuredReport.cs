/*
 * Holds a report laid out as an ordered list of groupings, outermost first, with the last one
 * treated as the detail grouping, together with the formula that supplies its data. At
 * construction it indexes every grouping's aggregations by result term, and IsAggregation and
 * GetAggregation consult that index. ReferentFunctionTerms uses the index to replace each
 * aggregated field with its source term, and keeps only terms whose referent is free in the
 * formula. The column count is computed lazily from field positions and then cached.
 */
using System;
using System.Collections.Generic;
using Jalrelix.Logic;
using Jalrelix.Utility;
using Jalrelix.Reports;

namespace Jalrelix.QueryViewing
{
    public class StructuredReport
    {
        private readonly Formula m_formula;
        private readonly IList<Grouping> m_groupings;
        private readonly Grouping m_detailGrouping;
        private int m_numCols;
        private readonly string m_title;
        /// <summary>
        /// Walking the groupings in order, the first aggregation seen for a result term wins, and
        /// later ones with the same result term are ignored.
        /// </summary>
        readonly Dictionary<ReferentFunctionTerm, Aggregation> m_aggregationMapping = new Dictionary<ReferentFunctionTerm, Aggregation>();

        public StructuredReport(Formula formula, IEnumerable<Grouping> groupings, string title)
        {
            m_formula = formula;
            m_groupings = new List<Grouping>(groupings);
            m_title = title;
            // DetailFields treats a null detail grouping as having no fields.
            m_detailGrouping = m_groupings.Last(null);
            buildAggregationMapping();
        }

        public Formula Formula
        {
            get { return m_formula; }
        }

        public IEnumerable<Grouping> Groupings
        {
            get { return m_groupings; }
        }

        /// <summary>
        /// Unlike m_detailGrouping, this indexes the list directly, so it throws
        /// ArgumentOutOfRangeException when there are no groupings.
        /// </summary>
        public Grouping InnerMostGropuing
        {
            get { return m_groupings[m_groupings.Count - 1]; }
        }

        public IEnumerable<Grouping> NonDetailGroupings
        {
            // Returns every grouping except the detail one. For example, three groupings give the
            // first two.
            get { return m_groupings.SubList(0, m_groupings.Count - 1); }
        }

        public IEnumerable<Aggregation> Aggregations
        {
            get { return m_aggregationMapping.Values; }
        }

        public string Title
        {
            get { return m_title; }
        }

        public Set<Referent> FreeReferents()
        {
            FreeReferentsCollector collector = new FreeReferentsCollector();
            return collector.Collect(m_formula);
        }

        /// <summary>
        /// Return the child of the given parent in the grouping hierarchy or null if this parent is a leaf.
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public Grouping GetChildGrouping(Grouping parent)
        {
            // The List enumerator starts before the first element, where Current is null. A null
            // parent therefore matches at once and yields the first grouping. The comparison is by
            // reference. If parent is absent or is the last grouping, MoveNext fails and the
            // method returns null.
            IEnumerator<Grouping> iter = m_groupings.GetEnumerator();
            while (!ReferenceEquals(iter.Current, parent))
            {
                if (!iter.MoveNext())
                {
                    return null;
                }
            }
            if (iter.MoveNext())
            {
                return iter.Current;
            }
            else
            {
                return null;
            }
        }

        private void buildAggregationMapping()
        {
            foreach (Grouping grouping in m_groupings)
            {
                foreach (Aggregation aggregation in grouping.Aggregations)
                {
                    if (!m_aggregationMapping.ContainsKey(aggregation.ResultTerm))
                    {
                        m_aggregationMapping[aggregation.ResultTerm] = aggregation;
                    }
                }
            }
        }

        public bool IsAggregation(ReferentFunctionTerm term)
        {
            return m_aggregationMapping.ContainsKey(term);
        }

        public Aggregation GetAggregation(ReferentFunctionTerm term)
        {
            Aggregation aggregation;
            // TryGetValue leaves aggregation null when the term is absent, so an unknown term
            // returns null rather than throwing.
            m_aggregationMapping.TryGetValue(term, out aggregation);
            return aggregation;
        }

        public IEnumerable<FieldPresentation> DetailFields()
        {
            return m_detailGrouping != null ? m_detailGrouping.FieldPresentations : new FieldPresentation[0];
        }

        public IEnumerable<FieldPresentation> AllFieldPresentations
        {
            get
            {
                List<FieldPresentation> fieldPresenations = new List<FieldPresentation>();
                foreach (Grouping grouping in m_groupings)
                {
                    fieldPresenations.AddRange(grouping.FieldPresentations);
                }
                return fieldPresenations;
            }
        }

        public int NumColumns
        {
            get
            {
                // Zero means not yet computed. Once set, the cache is at least 1, so it is
                // computed only once and ignores later changes to the fields. Positions are
                // zero-based: a highest position of 4 gives 5 columns, and no fields gives 1.
                if (m_numCols > 0)
                {
                    return m_numCols;
                }

                int numCols = 0;
                foreach (FieldPresentation fp in AllFieldPresentations)
                {
                    if (fp.ColumnPositon > numCols)
                    {
                        numCols = fp.ColumnPositon;
                    }
                }
                m_numCols = numCols + 1;
                return m_numCols;
            }
        }

        public IEnumerable<ReferentFunctionTerm> ReferentFunctionTerms()
        {
            Set<ReferentFunctionTerm> terms = new Set<ReferentFunctionTerm>();
            // Terms whose referent is not free in the report formula are left out.
            Set<Referent> referents = FreeReferents();
            foreach (Grouping grouping in Groupings)
            {
                foreach (FieldPresentation field in grouping.FieldPresentations)
                {
                    // For an aggregated field, the aggregation's source term is collected instead
                    // of the displayed result term, and it is filtered on the source's referent.
                    if (IsAggregation(field.ValueTerm))
                    {
                        Aggregation aggregation = GetAggregation(field.ValueTerm);
                        if (referents.Contains(aggregation.SourceTerm.Referent))
                        {
                            terms.Add(aggregation.SourceTerm);
                        }
                    }
                    else
                    {
                        if (referents.Contains(field.ValueTerm.Referent))
                        {
                            terms.Add(field.ValueTerm);
                        }
                    }
                }
                // Group-by terms go through the same free-referent filter as the field terms.
                foreach (ReferentFunctionTerm groupBy in grouping.GroupByTerms)
                {
                    if (referents.Contains(groupBy.Referent))
                    {
                        terms.Add(groupBy);
                    }
                }
            }
            return terms;
        }
    }
}

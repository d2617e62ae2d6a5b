/*
 * Immutable description of a chart: the grouping it draws from, the term that supplies labels, the
 * aggregate terms to plot, and a fixed height string.
 */
using Jalrelix.Utility;
using Jalrelix.Logic;
using System.Collections.Generic;

namespace Jalrelix.QueryViewing
{
    public class ChartDescription
    {
        private readonly Grouping m_grouping;
        private readonly ReferentFunctionTerm m_label;
        private readonly IList<ReferentFunctionTerm> m_aggreateTerms;

        public ChartDescription(Grouping grouping, ReferentFunctionTerm label, IEnumerable<ReferentFunctionTerm> aggreateTerms)
        {
            m_grouping = grouping;
            m_label = label;
            // Copies the incoming sequence into a new list, so later changes to the caller's
            // collection do not change the chart.
            m_aggreateTerms = new List<ReferentFunctionTerm>(aggreateTerms);
        }

        public ReferentFunctionTerm Label
        {
            get { return m_label; }
        }

        public Grouping Grouping
        {
            get { return m_grouping; }
        }

        public string Height
        {
            // Constant: every chart reports the same height whatever its content.
            get { return "2.25in"; }
        }

        public IEnumerable<ReferentFunctionTerm> AggregateTerms
        {
            get { return m_aggreateTerms; }
        }
    }
}

/*
 * Immutable record that pairs a result term with the aggregation kind and the source term it is
 * computed from. StructuredReport indexes these records by result term so it can tell aggregated
 * fields from plain ones.
 */
using Jalrelix.Logic;

namespace Jalrelix.QueryViewing
{
    public class Aggregation
    {
        private readonly AggregationEnum m_aggregationType;
        private readonly ReferentFunctionTerm m_resultTerm;
        private readonly ReferentFunctionTerm m_sourceTerm;

        public Aggregation(ReferentFunctionTerm resultTerm, AggregationEnum aggregationType, ReferentFunctionTerm sourceTerm)
        {
            // Stores the three arguments exactly as given and never changes them afterwards.
            m_aggregationType = aggregationType;
            m_resultTerm = resultTerm;
            m_sourceTerm = sourceTerm;
        }

        public AggregationEnum AggregationType
        {
            get { return m_aggregationType; }
        }

        public ReferentFunctionTerm ResultTerm
        {
            get { return m_resultTerm; }
        }

        public ReferentFunctionTerm SourceTerm
        {
            get { return m_sourceTerm; }
        }
    }
}

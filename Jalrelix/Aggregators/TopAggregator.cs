using System;
using System.Collections.Generic;
using System.Linq;
using Jalrelix.Logic;
using Jalrelix.Utility;
using Jalrelix.Reports;

namespace Jalrelix.Aggregators {
    public class TopAggregator : Aggregator {
        /// <summary>
        /// Minimum rank considered for this aggregator. For example, for most quantifiers
        /// this will be zero, but for the DAMON-type patterns of the form
        /// Most Professor access Many Document, there will be two aggregations
        /// built from Document: Top 1 Document, which  has minimum rank of zero, and
        /// Remaining Documents, which has minimum rank of 1.
        /// </summary>
        private int m_minRank;

        /// <summary>
        /// MaxRank considered for this aggregator, *if N is set to be 0, 
        /// which is the default*. Otherwise, the effective Maximum rank 
        /// is whatever N is. If the quantifier is not applicable 
        /// to the multiplicity (ie n > 1 for quantification over one,
        /// or vice-versa), then the number should be reset based on what the
        /// value actually is.
        /// </summary>
        private int m_maxRank;

        public TopAggregator(int minRank, int maxRank) {
            m_minRank = minRank;
            m_maxRank = maxRank;
        }  
        
        
        override public Formula Aggregate(Referent referent, Referent aggregatedReferent, List<Referent> perReferents,
            Formula perReferentsGeneratorFormula, Formula contextFormula, Dictionary<string, object> parameterValues,
            Referent comparativeGroup, Set<ReferentDesc> referentDescs)
        {
            // Adds the column description for referent; the call just after adds it again together
            // with the subtotal's Total column.
            AddReferentDesc(referentDescs, parameterValues, comparativeGroup, referent, aggregatedReferent);
            // The per-item distinct count of aggregatedReferent is held in this subtotal referent
            // and then ranked.
            Referent subTotalReferent = new Referent(aggregatedReferent, ReferentDerivationEnum.SubTotal);
            AddReferentDescsWithTotal(referentDescs, parameterValues, comparativeGroup, referent, 
                aggregatedReferent, subTotalReferent);
            Formula topOrBottomFormula = Aggregate(referent, subTotalReferent,
                perReferents, FormulaBuilder.CreateJoin(perReferentsGeneratorFormula, 
                 new AggregationFormula(AggregationEnum.CountDistinct, false, 
                 subTotalReferent, aggregatedReferent, null, 0, 0, contextFormula)),
                 parameterValues);
            return topOrBottomFormula;
        }

        private Formula Aggregate(Referent aggregateReferent, Referent referent, 
            IEnumerable<Referent> boundReferents, Formula source, Dictionary<string, object> parameterValues) 
        {
            // N counts items while ranks start at zero, so N - 1 is the maximum rank. With no N
            // the default m_maxRank + 1 gives back m_maxRank; N = 3 gives ranks up to 2.
            return new AggregationFormula(AggregationEnum.Max, false, aggregateReferent, referent, 
                boundReferents, m_minRank, (int)Math.Round((float)(NParamValue(parameterValues, m_maxRank + 1) - 1)), source);
        }

        override protected string NiceName(string referentNiceName, Dictionary<string, object> parameterValues) {
            // Same rank arithmetic as in Aggregate. Rank 0 means only the single top item, so the
            // name shows no number; otherwise it shows maxRank + 1, e.g. "Top 3 Document".
            int maxRank = (int)Math.Round((float)(NParamValue(parameterValues, m_maxRank + 1) - 1));
            if (maxRank == 0) {
                return "Top " + referentNiceName;
            }
            return "Top " + SimpleFormatter.Format(maxRank + 1) + " " + referentNiceName;
        }

        public override int GetHashCode() {
            // XOR of the min and max rank gives the same hash when the two are swapped; CompareTo
            // still tells such pairs apart.
            return base.GetHashCode() ^ m_minRank ^ m_maxRank;
        }

        public override int CompareTo(object obj) {
            int difference = base.CompareTo(obj);
            if (difference != 0) {
                return difference;
            }

            TopAggregator topBottom = obj as TopAggregator;
            difference = m_minRank.CompareTo(topBottom.m_minRank);
            if (difference != 0) {
                return difference;
            }
            return m_maxRank.CompareTo(topBottom.m_maxRank);
        }

        public override string ToString() {
            return "top agg min: " + m_minRank + " max: " + m_maxRank;
        }
    }
}

/*
 * Averages a distinct count across groups. Each per-referent group gets a subtotal counting
 * distinct values of the aggregated referent in the context, and an outer Avg folds those
 * subtotals into the result referent. Aggregate registers the report descriptions, including the
 * subtotal's, before it builds the nested formula.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalrelix.Logic;
using Jalrelix.Utility;
using Jalrelix.LogicProcessing;
using Jalrelix.Reports;

namespace Jalrelix.Aggregators {
    public class AverageAggregator : Aggregator {
        public AverageAggregator() {}

        override public Formula Aggregate(Referent referent, Referent aggregatedReferent, List<Referent> perReferents,
            Formula perReferentsGeneratorFormula, Formula contextFormula, Dictionary<string, object> parameterValues,
            Referent comparativeGroup, Set<ReferentDesc> referentDescs) 
        {
            AddReferentDesc(referentDescs, parameterValues, comparativeGroup, referent, aggregatedReferent);
            // The subtotal is a derived referent holding each group's distinct count.
            // AddReferentDescsWithTotal labels it with the aggregated name plus " Total".
            Referent subTotalReferent = new Referent(aggregatedReferent, 
                ReferentDerivationEnum.SubTotal);
            AddReferentDescsWithTotal(referentDescs, parameterValues, comparativeGroup, referent, 
                aggregatedReferent, subTotalReferent);
            // If the subtotals come out as 2, 4 and 6, the Avg yields 4, and the column is named
            // "<aggregated name> Average".
            Formula formula = Aggregate(referent, subTotalReferent,
                perReferents, FormulaBuilder.CreateJoin(perReferentsGeneratorFormula, 
                new AggregationFormula(AggregationEnum.CountDistinct, false, 
                subTotalReferent, aggregatedReferent, null, 0, 0, contextFormula)),
                parameterValues);
            return formula;
        }

        private Formula Aggregate(Referent aggregateReferent, Referent referent, IEnumerable<Referent> boundReferents,
            Formula source, Dictionary<string, object> parameterValues)
        {
            return new AggregationFormula(AggregationEnum.Avg, false, aggregateReferent, referent, boundReferents,
                0, 0, source);
        }

        override protected string NiceName(string referentNiceName, Dictionary<string, object> parameterValues) {
            return referentNiceName + " Average";
        }

        /// <summary>
        /// Only a Normal column is declared for the average itself. The subtotal's description
        /// still gets Normal and Total, because AddReferentDescsWithTotal fixes its own kinds.
        /// </summary>
        protected override IEnumerable<ColumnKindEnum> ColumnKinds {
            get {
                return new ColumnKindEnum[] { ColumnKindEnum.Normal };
            }
        }

        public override int CompareTo(object obj) {
            return base.CompareTo(obj);
        }
    }
}

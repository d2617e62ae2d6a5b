/*
 * Computes a fixed share of a grand total. Each group's distinct count of the aggregated referent
 * becomes a subtotal, a Sum over the per-referents gathers these into a total referent, and a
 * projection multiplies that total by the part. Aggregate registers descriptions for the result,
 * the subtotal and the total, then passes the result referent, the subtotal and the total to the
 * private overload in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalrelix.Logic;
using Jalrelix.Utility;
using Jalrelix.LogicProcessing;
using Jalrelix.Reports;

namespace Jalrelix.Aggregators {
    public class PercentOfSumAggregator : Aggregator {
        /// <summary>
        /// Share as a fraction, for example 0.25, whereas the N parameter gives it as a percent.
        /// </summary>
        private double m_part;

        public PercentOfSumAggregator(double part) {
            m_part = part;
        }

        override public Formula Aggregate(Referent referent, Referent aggregatedReferent, List<Referent> perReferents,
            Formula perReferentsGeneratorFormula, Formula contextFormula, Dictionary<string, object> parameterValues,
            Referent comparativeGroup, Set<ReferentDesc> referentDescs)
        {
            Referent subTotalReferent = new Referent(aggregatedReferent, ReferentDerivationEnum.SubTotal);
            Referent totalReferent = new Referent(referent, ReferentDerivationEnum.Total);
            AddReferentDescsWithTotal(referentDescs, parameterValues, comparativeGroup, referent, 
                aggregatedReferent, subTotalReferent);
            // The total referent gets the aggregated name plus " Total", the same label the
            // subtotal gets.
            AddReferentDescsWithTotal(referentDescs, parameterValues, comparativeGroup, referent,
                aggregatedReferent, totalReferent);

            // This lookup must come after the additions above, which put the result referent's
            // description into the set.
            ReferentDesc referentDesc = ReferentDesc.Find(referentDescs, referent);
            string referentNiceName = referentDesc.NiceName;
            Formula formula = Aggregate(referent, referentNiceName, subTotalReferent, totalReferent,
                perReferents, FormulaBuilder.CreateJoin(perReferentsGeneratorFormula,
                new AggregationFormula(AggregationEnum.CountDistinct, false,
                subTotalReferent, aggregatedReferent, null, 0, 0, contextFormula)),
                parameterValues);
            return formula;
        }

        private Formula Aggregate(Referent aggregateReferent, string aggregateReferentNiceName,
            Referent referent, Referent helperReferent,
            IEnumerable<Referent> boundReferents, Formula source, Dictionary<string, object> parameterValues) 
        {
            // With m_part 0.25 and no N, the default is 25, which divides back to 0.25; an N of 10
            // gives 0.1.
            double part = NParamValue(parameterValues, m_part*100)/100;
            IDictionary<Referent, IUnaryPredicate> unaryPredicates =
                new UnaryPredicateCollector(false, true).Collect(source);
            // The predicate is looked up under the subtotal referent, which arrives in the
            // referent parameter here.
            IUnaryPredicate unaryPredicate = unaryPredicates[referent];
            ReferentFunction wholeFunction = ReferentFunction.GetCount(unaryPredicate.ReferentFunctions);
            // The Sum aggregation builds the total referent from the subtotals across the bound
            // per-referents, and the projection scales its "Count" term. If the summed subtotals
            // come to 40, a part of 0.25 yields 10.
            return new ProjectionFormula(aggregateReferent,
                new ValueFunctionTerm(ValueFunctionEnum.Multiply,
                new ConstantTerm(part),
                new ReferentFunctionTerm(helperReferent, "Count")), unaryPredicate,
                wholeFunction, new Referent[] { helperReferent },
                new AggregationFormula(AggregationEnum.Sum, false, helperReferent, referent, boundReferents, 0, 0, source)
            );
        }

        override protected string NiceName(string referentNiceName, Dictionary<string, object> parameterValues) {
            // The label shows the percent, not the fraction, so a part of 0.25 is formatted as 25
            // followed by "% of Total ".
            return SimpleFormatter.Format(NParamValue(parameterValues, m_part * 100)) + "% of Total " + referentNiceName;
        }

        protected override IEnumerable<ColumnKindEnum> ColumnKinds {
            get {
                return new ColumnKindEnum[] { ColumnKindEnum.Normal };
            }
        }

        public override int GetHashCode() {
            return base.GetHashCode() ^ m_part.GetHashCode();
        }

        public override int CompareTo(object obj) {
            int difference = base.CompareTo(obj);
            if (difference != 0) {
                return difference;
            }

            PercentOfSumAggregator percentAggr = obj as PercentOfSumAggregator;
            return m_part.CompareTo(percentAggr.m_part);
        }

        public override string ToString() {
            return "percent of sum agg part: " + m_part;
        }
    }
}

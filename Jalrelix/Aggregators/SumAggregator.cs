/*
 * Builds a Sum aggregation formula for a referent. The public Aggregate first records a referent
 * description, then joins the per-referent generator formula with the context formula. It wraps
 * that join in a Sum aggregation that only counts referents whose Count is above zero. Display
 * names get a " Total" suffix, and the only column kind is Summary.
 */
using System.Collections.Generic;
using Jalrelix.Logic;
using Jalrelix.Reports;
using Jalrelix.Utility;
using System;

namespace Jalrelix.Aggregators {
    public class SumAggregator : Aggregator {
        public SumAggregator() {
        }

        public override Formula Aggregate(Referent referent, Referent aggregatedReferent, List<Referent> perReferents, Formula perReferentsGeneratorFormula, Formula contextFormula,
            Dictionary<string, object> parameterValues, Referent comparativeGroup, Set<ReferentDesc> referentDescs) {
            // The description is added to the caller's set before the formula is built.
            AddReferentDesc(referentDescs, parameterValues, comparativeGroup, referent, aggregatedReferent);
            Formula source =
                Aggregate(referent, aggregatedReferent, perReferents, FormulaBuilder.CreateJoin(perReferentsGeneratorFormula, contextFormula), parameterValues);
            return source;
        }

        private Formula Aggregate(Referent aggregateReferent, Referent referent, IEnumerable<Referent> boundReferents, Formula source,
            Dictionary<string, object> parameterValues) {
            // The join is filtered by Count > 0 on the second argument, so only referents with a
            // positive Count feed the sum.
            return new AggregationFormula(AggregationEnum.Sum, false, aggregateReferent, referent, boundReferents,
                0, 0, new ConstraintFormula(new ComparisonFormula(ComparisonOperatorEnum.MoreThan, new ReferentFunctionTerm(referent, "Count"), new ConstantTerm(0)), (IEnumerable<Referent>)null, source));
        }

        protected override string NiceName(string referentNiceName, Dictionary<string, object> parameterValues) {
            // parameterValues is ignored, so "Sales" always becomes "Sales Total".
            return referentNiceName + " Total";
        }

        protected override IEnumerable<ColumnKindEnum> ColumnKinds {
            get { return new[] {ColumnKindEnum.Summary}; }
        }

        /// <summary>
        /// Ordering is left entirely to the base class.
        /// </summary>
        public override int CompareTo(object obj) {
            return base.CompareTo(obj);
        }
    }
}

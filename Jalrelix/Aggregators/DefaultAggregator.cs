/*
 * Counts distinct values of the aggregated referent for each group of the per-referents, with no
 * subtotal stage. The generator formula and the context are joined and counted straight into the
 * result referent. The report column keeps the aggregated referent's own name and has only a
 * Normal kind.
 */
using System;
using System.Collections.Generic;
using Jalrelix.Logic;
using Jalrelix.Utility;
using Jalrelix.Reports;

namespace Jalrelix.Aggregators {
    public class DefaultAggregator : Aggregator {
        public DefaultAggregator() {}

        override public Formula Aggregate(Referent referent, Referent aggregatedReferent, List<Referent> perReferents,
            Formula perReferentsGeneratorFormula, Formula contextFormula, Dictionary<string, object> parameterValues,
            Referent comparativeGroup, Set<ReferentDesc> referentDescs)
        {
            AddReferentDesc(referentDescs, parameterValues, comparativeGroup, referent, aggregatedReferent);
            // The context formula is joined as it stands, so the result is the raw distinct count
            // rather than a statistic taken over per-group counts.
            Formula formula = Aggregate(referent, aggregatedReferent,
                perReferents, FormulaBuilder.CreateJoin(perReferentsGeneratorFormula, contextFormula), 
                parameterValues);
            return formula;
        }

        private Formula Aggregate(Referent aggregateReferent, Referent referent, IEnumerable<Referent> boundReferents,
            Formula source, Dictionary<string, object> parameterValues)
        {
            return new AggregationFormula(AggregationEnum.CountDistinct, false, aggregateReferent, referent, 
                boundReferents, 0, 0, source);
        }

        override protected string NiceName(string referentNiceName, Dictionary<string, object> parameterValues) {
            return referentNiceName;
        }

        protected override IEnumerable<ColumnKindEnum> ColumnKinds {
            get {
                return new ColumnKindEnum[] {ColumnKindEnum.Normal};
            }
        }

        public override int CompareTo(object obj) {
            return base.CompareTo(obj);
        }
    }
}

/*
 * Fills a result column with one constant number, either the N parameter or a fixed default, so
 * that a sentence can quote it. Aggregate records a "Constant N" description and builds a
 * distinct-count subtotal over the context. The private overload then takes the unary predicate
 * attached to that subtotal and projects the constant over the same referent functions.
 */
using System;
using System.Collections.Generic;
using Jalrelix.Logic;
using Jalrelix.Utility;
using Jalrelix.LogicProcessing;
using Jalrelix.Reports;

namespace Jalrelix.Aggregators {
    /// <summary>
    /// For supplying a single number for filling in pretty sentences.
    /// </summary>
    public class NumberAggregator : Aggregator {
        /// <summary>
        /// Fallback used when parameterValues has no N or holds null for it.
        /// </summary>
        private double m_defaultNumber;

        public NumberAggregator(string paramName, double defaultNumber) {
            m_defaultNumber = defaultNumber;
        }

        override public Formula Aggregate(Referent referent, Referent aggregatedReferent, List<Referent> perReferents,
            Formula perReferentsGeneratorFormula, Formula contextFormula, Dictionary<string, object> parameterValues,
            Referent comparativeGroup, Set<ReferentDesc> referentDescs) 
        {
            AddReferentDesc(referentDescs, parameterValues, comparativeGroup, referent, aggregatedReferent);
            // The subtotal is built so that its unary predicate, collected from the joined source,
            // can supply the referent functions for the projection.
            Referent subTotalReferent = new Referent(aggregatedReferent, ReferentDerivationEnum.SubTotal);
            Formula formula = Aggregate(referent, subTotalReferent,
                perReferents, FormulaBuilder.CreateJoin(perReferentsGeneratorFormula,
                new AggregationFormula(AggregationEnum.CountDistinct, false,
                subTotalReferent, aggregatedReferent, new Referent[] {}, 0, 0, contextFormula)),
                parameterValues);
            return formula;
        }
        
        private Formula Aggregate(Referent aggregateReferent, Referent referent,
            IEnumerable<Referent> boundReferents, Formula source, Dictionary<string, object> parameterValues) 
        {
            double defaultNumber = NParamValue(parameterValues, m_defaultNumber);

            IDictionary<Referent, IUnaryPredicate> unaryPredicates =
                new UnaryPredicateCollector(false, true).Collect(source);
            // Indexing the dictionary throws KeyNotFoundException if the collector produced no
            // predicate for the subtotal referent.
            IUnaryPredicate unaryPredicate = unaryPredicates[referent];
            ReferentFunction wholeFunction = ReferentFunction.GetCount(unaryPredicate.ReferentFunctions);
            // With N set to 5, every projected row gets 5 and the column reads "Constant 5". The
            // whole function is a count over the predicate's referent functions.
            return new ProjectionFormula(aggregateReferent,
                new ConstantTerm(defaultNumber),
                unaryPredicate, wholeFunction, new Referent[] {}, TrueFormula.GetInstance());
        }

        override protected string NiceName(string referentNiceName, Dictionary<string, object> parameterValues) {
            return "Constant " + NParamValue(parameterValues, m_defaultNumber);
        }

        protected override IEnumerable<ColumnKindEnum> ColumnKinds {
            get {
                return new ColumnKindEnum[] { ColumnKindEnum.Normal};
            }
        }

        public override int CompareTo(object obj) {
            int difference = base.CompareTo(obj);
            if (difference != 0) {
                return difference;
            }
            NumberAggregator numberObj = obj as NumberAggregator;
            // Ties on the base comparison are broken by the default number alone.
            return m_defaultNumber.CompareTo(numberObj.m_defaultNumber);
        }
    }
}

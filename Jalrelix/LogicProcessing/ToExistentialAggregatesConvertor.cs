/*
 * Rewrites aggregations into existential form, marking them Exists and, where needed, putting them
 * under a left join with a generator built from the formulas they are joined with. The inherited
 * traversal first maps the aggregation's source with narrowed context. The rewrite then decides
 * per aggregation whether to mark it directly, keep it as it was, or attach a generator, and
 * throws when the available generators do not cover the aggregation.
 */
using System;
using System.Collections.Generic;

using Jalrelix.Logic;
using Jalrelix.Utility;

namespace Jalrelix.LogicProcessing
{
    public class ToExistentialAggregatesConvertor : FormulaMapperWithGenerators
    {
        /// <summary>
        /// When true, aggregations that are neither existential nor constrained above zero keep
        /// their Exists flag instead of being given a generator.
        /// </summary>
        private bool m_convertConstrainedAggregationsOnly;

        /// <summary>
        /// The top-level convertor starts with no constrained referents and no potential
        /// generators.
        /// </summary>
        public ToExistentialAggregatesConvertor(bool convertConstrainedAggregationsOnly)
        {
            m_convertConstrainedAggregationsOnly = convertConstrainedAggregationsOnly;
        }

        protected ToExistentialAggregatesConvertor(IEnumerable<Referent> constraintedToMoreThanZeroReferents,
                            IEnumerable<Formula> potentialGenerators) 
                              : base(constraintedToMoreThanZeroReferents, potentialGenerators)
        {
        }

        protected override FormulaMapperWithGenerators Clone(
            IEnumerable<Referent> constraintedToMoreThanZeroReferents, 
            IEnumerable<Formula> potentialGenerators)
        {
            return new ToExistentialAggregatesConvertor(constraintedToMoreThanZeroReferents, potentialGenerators);
        }

        public Formula Convert(Formula formula)
        {
            return Visit(formula);
        }

        public override Formula Visit(AggregationFormula aggregateFormula)
        {
            // The inherited visit maps the source with the aggregation's narrowed context; only
            // that mapped source is reused, and every branch below rebuilds the node around it.
            var mappedAggregationFormula = base.Visit(aggregateFormula) as AggregationFormula;
            Formula mappedSource = mappedAggregationFormula.Source;

            // An aggregation already existential, or whose aggregate referent an enclosing
            // constraint requires above zero, becomes existential with no generator attached.
            if (aggregateFormula.Exists || IsConstrainedToBeMoreThan0(aggregateFormula.AggregateReferent))
            {
                return new AggregationFormula(aggregateFormula.Operator,
                                            true,
                                            aggregateFormula.AggregateReferent,
                                            aggregateFormula.Referent,
                                            aggregateFormula.BoundReferents,
                                            aggregateFormula.MinRank,
                                            aggregateFormula.MaxRank,
                                            mappedSource);
            }
            if (m_convertConstrainedAggregationsOnly)
            {
                return new AggregationFormula(aggregateFormula.Operator,
                                            aggregateFormula.Exists,
                                            aggregateFormula.AggregateReferent,
                                            aggregateFormula.Referent,
                                            aggregateFormula.BoundReferents,
                                            aggregateFormula.MinRank,
                                            aggregateFormula.MaxRank,
                                            mappedSource);
            }
            // Example: inside Join(P(x), Agg) the aggregation's potential generators are [P(x)],
            // so the generator is built from P(x) limited to the aggregation's free referents;
            // with no potential generators it is null.
            Formula generator = ProperGenerator(aggregateFormula);
            // Each independent referent of the aggregation other than its aggregate referent must
            // be produced by the generator, or the conversion is refused.
            if (!DoesGeneratorCoverFormula(generator, aggregateFormula))
            {
                throw new ArgumentException("Cannot convert an aggregate to existential form, because the generators do not cover it.", "aggragateFormula");
            }
            Formula existentialFormula = new AggregationFormula(aggregateFormula.Operator,
                                                     true,
                                                     aggregateFormula.AggregateReferent,
                                                     aggregateFormula.Referent,
                                                     aggregateFormula.BoundReferents,
                                                     aggregateFormula.MinRank,
                                                     aggregateFormula.MaxRank,
                                                     mappedSource);
            Formula result = existentialFormula;
            // A null generator leaves the existential aggregation unjoined; otherwise the
            // generator is the left side, so its rows are kept whether or not the aggregation
            // matches them.
            if (generator != null)
                result = new LeftJoinFormula(generator, existentialFormula);
            return result;
        }
    }
}

/*
 * Weakens a formula by replacing with True every predicate or comparison that mentions a referent
 * outside an allowed set. Each aggregation, constraint or projection hands a new limiter down to
 * its parts. That limiter's allowed set is widened by the referents the node binds, so referents
 * bound inside the formula stay usable there.
 */
using System.Collections.Generic;
using Jalrelix.Logic;
using Jalrelix.Utility;

namespace Jalrelix.LogicProcessing
{
    public class FormulaLimiter : FormulaMapper
    {
        /// <summary>
        /// The allowed referents are filled once, in the constructor. Nested scopes get their own
        /// limiter instead of changing this set.
        /// </summary>
        private Set<Referent> m_referents = new Set<Referent>();

        public FormulaLimiter(IEnumerable<Referent> referents)
        {
            m_referents.AddRange(referents);
        }

        public Formula Limit(Formula formula)
        {
            return Visit(formula);
        }

        public override Formula Visit(UnaryPredicateFormula unaryPredicateFormula)
        {
            return HardLimit(unaryPredicateFormula);
        }

        public override Formula Visit(BinaryPredicate binaryPredicate)
        {
            return HardLimit(binaryPredicate);
        }

        public override Formula Visit(ComparisonFormula comparisonFormula)
        {
            return HardLimit(comparisonFormula);
        }

        public override Formula Visit(AggregationFormula aggregateFormula)
        {
            var referents = new Set<Referent>();
            referents.AddRange(m_referents);
            referents.AddRange(aggregateFormula.BoundReferents);
            // The aggregate referent is removed after the widening, so it is never allowed inside
            // the source, even when the outer set holds it.
            referents.Remove(aggregateFormula.AggregateReferent);
            return new AggregationFormula(aggregateFormula.Operator,
                                          aggregateFormula.Exists,
                                          aggregateFormula.AggregateReferent,
                                          aggregateFormula.Referent,
                                          aggregateFormula.BoundReferents,
                                          aggregateFormula.MinRank,
                                          aggregateFormula.MaxRank,
                                          new FormulaLimiter(referents).Limit(aggregateFormula.Source));
        }

        public override Formula Visit(ConstraintFormula constraintFormula)
        {
            var referents = new Set<Referent>();
            referents.AddRange(m_referents);
            referents.AddRange(constraintFormula.BoundReferents);
            var limiter = new FormulaLimiter(referents);
            return new ConstraintFormula(limiter.Limit(constraintFormula.Constraint),
                                         constraintFormula.BoundReferents,
                                         limiter.Limit(constraintFormula.Source));
        }

        public override Formula Visit(ProjectionFormula projectionFormula)
        {
            var referents = new Set<Referent>();
            referents.AddRange(m_referents);
            referents.AddRange(projectionFormula.BoundReferents);
            var limiter = new FormulaLimiter(referents);
            var termReferents = new TermFreeReferentsCollector().Collect(projectionFormula.Term);
            // If the projected term uses a referent outside the widened set, the projection is
            // dropped. A True constraint with the same bound referents still binds them over the
            // limited source.
            if (!CollectionMethods.IsSubsetOf<Referent>(termReferents, referents))
                return new ConstraintFormula(TrueFormula.GetInstance(),
                                             projectionFormula.BoundReferents,
                                             limiter.Limit(projectionFormula.Source));

            return new ProjectionFormula(projectionFormula.Referent,
                                         projectionFormula.Term,
                                         projectionFormula.UnaryPredicate,
                                         projectionFormula.ReferentFunction,
                                         projectionFormula.BoundReferents,
                                         limiter.Limit(projectionFormula.Source));
        }

        private Formula HardLimit(Formula formula)
        {
            var freeReferents = new FreeReferentsCollector().Collect(formula);
            // Example: with allowed set {a, b}, an atom over a and c becomes True, while one over
            // a and b is kept. An atom with no free referents is always kept.
            if (CollectionMethods.IsSubsetOf<Referent>(freeReferents, m_referents))
                return formula;
            return TrueFormula.GetInstance();
        }
    }
}

/*
 * Computes, by walking a formula tree, the set of formulas that must hold whenever the given
 * formula holds. Leaf formulas yield only themselves, inner joins and constraints take the union
 * of their children's sets, left joins take only the left side, and or-formulas keep only what
 * both branches share. Constraint, projection and existential aggregation results are then
 * filtered through RemoveExcessImplications. That step uses FreeReferentsCollector to drop any
 * implied formula that mentions a referent not free in the enclosing formula.
 */
using System.Collections.Generic;
using Jalrelix.Logic;
using Jalrelix.Utility;

namespace Jalrelix.LogicProcessing
{
    /// <summary>
    /// Collects the set of formulas that a formula implies, including the formula itself and its
    /// implied sub-formulas.
    /// </summary>
    public class ImplicationsCollector : FormulaVisitor<Set<Formula>>
    {
        Set<Formula> m_emptySet = new Set<Formula>();

        public ImplicationsCollector()
        {
        }

        /// <summary>
        /// Entry point: the result always contains the formula itself, plus whatever its
        /// sub-formulas imply under the rules of each Visit overload.
        /// </summary>
        public Set<Formula> Collect(Formula formula)
        {
            return Visit(formula);
        }

        public override Set<Formula> Visit(TrueFormula trueFormula)
        {
            return Singleton(trueFormula);
        }

        public override Set<Formula> Visit(UnaryPredicateFormula unaryPredicateFormula)
        {
            return Singleton(unaryPredicateFormula);
        }

        public override Set<Formula> Visit(BinaryPredicate binaryPredicate)
        {
            return Singleton(binaryPredicate);
        }

        public override Set<Formula> Visit(ComparisonFormula comparisonFormula)
        {
            return Singleton(comparisonFormula);
        }

        public override Set<Formula> Visit(ConstraintFormula constraintFormula)
        {
            Set<Formula> result = new Set<Formula>();
            // Both the constraint and the source must hold, so their implications are unioned
            // before the filtering step.
            result.AddRange(Visit(constraintFormula.Constraint));
            result.AddRange(Visit(constraintFormula.Source));
            result.Add(constraintFormula);
            // Keeps only implications whose free referents are all free in this formula, removing
            // those that mention referents bound here.
            return RemoveExcessImplications(result, constraintFormula);
        }

        public override Set<Formula> Visit(ProjectionFormula projectionFormula)
        {
            Set<Formula> result = new Set<Formula>();
            // A projection without a source implies nothing beyond itself, which is then still
            // passed through the referent filter.
            if (projectionFormula.Source != null)
            {
                result.AddRange(Visit(projectionFormula.Source));
            }
            result.Add(projectionFormula);

            return RemoveExcessImplications(result, projectionFormula);
        }

        public override Set<Formula> Visit(LeftJoinFormula leftJoinFormula)
        {
            Set<Formula> result = new Set<Formula>();
            // Only the left side is implied, because the right side of a left join may not match.
            result.AddRange(Visit(leftJoinFormula.Left));
            result.Add(leftJoinFormula);

            return result;
        }

        public override Set<Formula> Visit(JoinFormula joinFormula)
        {
            Set<Formula> result = new Set<Formula>();
            // An inner join needs both sides to match, so both are implied; unlike constraints and
            // projections, no referent filtering is applied here.
            result.AddRange(Visit(joinFormula.Left));
            result.AddRange(Visit(joinFormula.Right));
            result.Add(joinFormula);

            return result;
        }

        public override Set<Formula> Visit(OrFormula orFormula)
        {
            Set<Formula> left = new Set<Formula>();
            // The left result is copied into a new set before it is intersected with the right
            // branch's result.
            left.AddRange(Visit(orFormula.Left));

            // An or-formula implies only what both branches imply, plus the or-formula itself.
            left = left.Intersect(Visit(orFormula.Right));

            left.Add(orFormula);

            return left;
        }

        public override Set<Formula> Visit(AggregationFormula aggregateFormula)
        {
            if (aggregateFormula.Exists)
            {
                // The source's result set is extended in place, then filtered against the
                // aggregation's own free referents.
                Set<Formula> result = Visit(aggregateFormula.Source);
                result.Add(aggregateFormula);
                return RemoveExcessImplications(result, aggregateFormula);
            }
            // A non-existential aggregate implies nothing about its source, so it yields only
            // itself.
            return Singleton(aggregateFormula);
        }

        /// <summary>
        /// The free referents of the enclosing formula become the allowed set. For example, if the
        /// formula is free only in x, an implication free in x and y is dropped, while one free in
        /// x alone is kept.
        /// </summary>
        public Set<Formula> RemoveExcessImplications(IEnumerable<Formula> implications, Formula formula)
        {
            return RemoveExcessImplications(implications, new FreeReferentsCollector().Collect(formula));
        }

        public Set<Formula> RemoveExcessImplications(IEnumerable<Formula> implications, Set<Referent> referents)
        {
            Set<Formula> result = new Set<Formula>();
            foreach (var implication in implications)
            {
                // Subset test: an implication with no free referents passes for any allowed set,
                // so it is always kept.
                if (new FreeReferentsCollector().Collect(implication).IsSubsetOf(referents))
                {
                    result.Add(implication);
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a new one-element set, used by the leaf overloads and by non-existential
        /// aggregations.
        /// </summary>
        private Set<Formula> Singleton(Formula formula)
        {
            Set<Formula> result = new Set<Formula>();
            result.Add(formula);
            return result;
        }
    }
}

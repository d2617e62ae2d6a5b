/*
 * Gathers, for each referent in a formula, the unary predicate that applies to it. Entries come
 * from unary predicate formulas, both ends of binary predicates, projections and aggregations.
 * Results are built bottom-up: joins merge both sides, an or-formula keeps only referents found on
 * both sides, and comparisons and True contribute nothing. Constructor flags can skip the entries
 * that projections and aggregations add, and can drop referents bound by aggregations, constraints
 * and projections.
 */
using System.Collections.Generic;
using Jalrelix.Logic;
using Jalrelix.Utility;

namespace Jalrelix.LogicProcessing
{
    public class UnaryPredicateCollector : FormulaVisitor<IDictionary<Referent, IUnaryPredicate>>
    {
        /// <summary>
        /// When set, projections and aggregations add no entries of their own; unary and binary
        /// predicates are still collected.
        /// </summary>
        private bool m_collectDbPredicatesOnly;
        /// <summary>
        /// When set, referents bound at an aggregation, constraint or projection are removed from
        /// the result.
        /// </summary>
        private bool m_collectFreeReferentsOnly;

        public UnaryPredicateCollector(bool collectDbPredicatesOnly, bool collectFreeReferentsOnly)
        {
            m_collectDbPredicatesOnly = collectDbPredicatesOnly;
            m_collectFreeReferentsOnly = collectFreeReferentsOnly;
        }

        public IDictionary<Referent, IUnaryPredicate> Collect(Formula formula)
        {
            return Visit(formula);
        }

        public override IDictionary<Referent, IUnaryPredicate> Visit(AggregationFormula aggregateFormula)
        {
            var dictionary = Visit(aggregateFormula.Source);
            var newDictionary = new Dictionary<Referent, IUnaryPredicate>();
            newDictionary.AddRange(dictionary);

            if (!m_collectDbPredicatesOnly)
            {
                IUnaryPredicate predicate;
                // An absent key leaves predicate null, so no entry is added. Example: a source
                // giving {r: P} for an aggregation of r into a yields {r: P, a: P}.
                newDictionary.TryGetValue(aggregateFormula.Referent, out predicate);
                if (predicate != null)
                    newDictionary[aggregateFormula.AggregateReferent] = predicate;
            }

            // The removal runs after the copy, so the aggregate referent can inherit the predicate
            // of a referent that is then removed.
            if (m_collectFreeReferentsOnly)
                newDictionary.RemoveKeys(aggregateFormula.BoundReferentsAndReferent);

            return newDictionary;
        }

        public override IDictionary<Referent, IUnaryPredicate> Visit(BinaryPredicate binaryPredicate)
        {
            var dictionary = new Dictionary<Referent, IUnaryPredicate>();
            dictionary[binaryPredicate.HeadReferent] = binaryPredicate.DbRelation.HeadUnaryPredicate;
            // If the head and modifier are the same referent, the modifier's predicate overwrites
            // the head's.
            dictionary[binaryPredicate.ModifierReferent] = binaryPredicate.DbRelation.ModifierUnaryPredicate;
            return dictionary;
        }

        public override IDictionary<Referent, IUnaryPredicate> Visit(ComparisonFormula comparisonFormula)
        {
            return new Dictionary<Referent, IUnaryPredicate>();
        }

        public override IDictionary<Referent, IUnaryPredicate> Visit(ConstraintFormula constraintFormula)
        {
            var dictionary = Visit(constraintFormula.Source);
            // This edits in place the dictionary returned for the source, which each visit builds
            // fresh.
            if (m_collectFreeReferentsOnly)
                dictionary.RemoveKeys(constraintFormula.BoundReferents);
            return dictionary;
        }

        public override IDictionary<Referent, IUnaryPredicate> Visit(JoinFormula joinFormula)
        {
            var dictionary = Visit(joinFormula.Left);
            var otherDictionary = Visit(joinFormula.Right);
            return dictionary.Union(otherDictionary);
        }

        public override IDictionary<Referent, IUnaryPredicate> Visit(LeftJoinFormula leftJoinFormula)
        {
            var dictionary = Visit(leftJoinFormula.Left);
            var otherDictionary = Visit(leftJoinFormula.Right);
            return dictionary.Union(otherDictionary);
        }

        public override IDictionary<Referent, IUnaryPredicate> Visit(OrFormula orFormula)
        {
            var dictionary = Visit(orFormula.Left);
            var otherDictionary = Visit(orFormula.Right);
            // Only referents typed on both branches of the or survive.
            return dictionary.IntersectKeys(otherDictionary.Keys);
        }

        public override IDictionary<Referent, IUnaryPredicate> Visit(ProjectionFormula projectionFormula)
        {
            var dictionary = Visit(projectionFormula.Source);
            var newDictionary = new Dictionary<Referent, IUnaryPredicate>();
            newDictionary.AddRange(dictionary);

            if (m_collectFreeReferentsOnly)
                newDictionary.RemoveKeys(projectionFormula.BoundReferents);
            // This is set after the removal, so the projected referent keeps its entry even if it
            // is among the bound referents.
            if (!m_collectDbPredicatesOnly)
                newDictionary[projectionFormula.Referent] = projectionFormula.UnaryPredicate;

            return newDictionary;
        }

        public override IDictionary<Referent, IUnaryPredicate> Visit(TrueFormula trueFormula)
        {
            return new Dictionary<Referent, IUnaryPredicate>();
        }

        public override IDictionary<Referent, IUnaryPredicate> Visit(UnaryPredicateFormula unaryPredicateFormula)
        {
            var dictionary = new Dictionary<Referent, IUnaryPredicate>();
            dictionary[unaryPredicateFormula.Referent] = unaryPredicateFormula.Predicate;
            return dictionary;
        }
    }
}

/*
 * Rewrites a formula so that aggregations, constraints and projections bind only those referents
 * that do not depend on their own free referents. An aggregation with Exists set is removed
 * outright when its aggregated referent is dependent. After both sides of a join, left join or
 * or-formula are rewritten, referents newly exposed on both sides are renamed to fresh names on
 * the right side. Flatten is the entry point: it seeds the set of used names that fresh-name
 * generation checks against.
 */
using System;
using System.Collections.Generic;
using Jalrelix.Logic;
using Jalrelix.Utility;

namespace Jalrelix.LogicProcessing
{
    public class FormulaFlattener : FormulaMapper
    {
        /// <summary>
        /// Supplies the dependencies between a source formula's referents for
        /// IndependentBoundReferents.
        /// </summary>
        private readonly DependencyCollector m_dependencyCollector;
        private readonly IReferentSubstitutionListener m_listener;
        /// <summary>
        /// Every referent name already taken. It grows across Flatten calls on one instance, so a
        /// fresh name is never handed out twice by it.
        /// </summary>
        private readonly Set<Referent> m_usedReferents;

        public FormulaFlattener(DependencyCollector dependencyCollector, IReferentSubstitutionListener listener)
        {
            m_dependencyCollector = dependencyCollector;
            m_listener = listener;
            m_usedReferents = new Set<Referent>();
        }

        public Formula Flatten(Formula formula)
        {
            // Seeding with every referent of the input, before any rewriting, keeps generated
            // names from colliding with names already in the formula.
            m_usedReferents.AddRange(new ReferentsCollector().Collect(formula));
            return Visit(formula);
        }

        public override Formula Visit(JoinFormula joinFormula)
        {
            var leftSource = joinFormula.Left;
            var left = Visit(leftSource);

            var rightSource = joinFormula.Right;
            var right = Visit(rightSource);

            // Only the right side is renamed; the left keeps its names.
            var newRight = RemapRight(leftSource, left, rightSource, right);
            var formula = new JoinFormula(left, newRight);

            return formula;
        }

        public override Formula Visit(LeftJoinFormula leftJoinFormula)
        {
            var leftSource = leftJoinFormula.Left;
            var left = Visit(leftSource);

            var rightSource = leftJoinFormula.Right;
            var right = Visit(rightSource);

            var newRight = RemapRight(leftSource, left, rightSource, right);
            var formula = new LeftJoinFormula(left, newRight);

            return formula;
        }

        public override Formula Visit(OrFormula orFormula)
        {

            var leftSource = orFormula.Left;
            var left = Visit(leftSource);

            var rightSource = orFormula.Right;
            var right = Visit(rightSource);

            var newRight = RemapRight(leftSource, left, rightSource, right);
            var formula = new OrFormula(left, newRight);

            return formula;
        }

        private Formula RemapRight(Formula leftSource, Formula left, Formula rightSource, Formula right)
        {
            // Compares each rewritten side with its original to get the free referents that
            // flattening newly exposed. Only referents exposed on both sides clash; referents that
            // were already free on both sides stay shared.
            var leftReferents = new FreeReferentsCollector().FreeReferentsNotInTheOtherFormula(left, leftSource);
            var rightReferents = new FreeReferentsCollector().FreeReferentsNotInTheOtherFormula(right, rightSource);
            var commonReferents = leftReferents.Intersect(rightReferents);

            Formula newRight = right;
            foreach (var referent in commonReferents)
            {
                Referent candidate = null;
                // The search tries suffixes 0, 1, 2 and so on until it finds an unused name.
                // Example: if Referent(r, "0") is taken, the right side's r becomes Referent(r,
                // "1"), and that name is then reserved.
                for (var i = 0; true; i++)
                {
                    candidate = new Referent(referent, i.ToString());
                    if (!m_usedReferents.Contains(candidate))
                    {
                        m_usedReferents.Add(candidate);
                        break;
                    }
                }
                // Renames are chained, so each substitution applies to the result of the one
                // before.
                newRight = new ReferentSubstitutor(referent, candidate, m_listener).Map(newRight);
            }
            return newRight;
        }

        public override Formula Visit(AggregationFormula aggregateFormula)
        {
            var source = Visit(aggregateFormula.Source);
            // Without Exists, the aggregation is always kept. Its bound referents become every
            // referent free in the rewritten source but not in the aggregation, minus its
            // Referent; no dependency check is made.
            if (!aggregateFormula.Exists)
            {
                var boundReferents = BoundReferents(aggregateFormula, source);
                return new AggregationFormula(aggregateFormula.Operator,
                                              aggregateFormula.Exists,
                                              aggregateFormula.AggregateReferent,
                                              aggregateFormula.Referent,
                                              boundReferents.Subtract(aggregateFormula.Referent),
                                              aggregateFormula.MinRank,
                                              aggregateFormula.MaxRank,
                                              source);
            }

            var independentReferents = IndependentBoundReferents(aggregateFormula, source);
            // If the aggregated referent does not depend on the aggregation's free referents, the
            // aggregation is kept, binding only the independent referents.
            if (independentReferents.Contains(aggregateFormula.Referent))
            {
                return new AggregationFormula(aggregateFormula.Operator,
                                              aggregateFormula.Exists,
                                              aggregateFormula.AggregateReferent,
                                              aggregateFormula.Referent,
                                              independentReferents.Subtract(aggregateFormula.Referent),
                                              aggregateFormula.MinRank,
                                              aggregateFormula.MaxRank,
                                              source);
            }
            independentReferents = independentReferents.Subtract(aggregateFormula.Referent);
            // Otherwise the aggregation is removed: its Referent is renamed to the
            // AggregateReferent throughout the source.
            var newSource = new ReferentSubstitutor(aggregateFormula.Referent, aggregateFormula.AggregateReferent, m_listener).Map(source);
            if (independentReferents.IsEmpty())
                return newSource;
            // A True constraint keeps the remaining independent referents bound once the
            // aggregation is gone.
            return new ConstraintFormula(TrueFormula.GetInstance(), independentReferents, newSource);
        }

        public override Formula Visit(ConstraintFormula constraintFormula)
        {
            var source = Visit(constraintFormula.Source);
            // The constraint part is flattened too, but its bound referents are computed from the
            // source only.
            var constraint = Visit(constraintFormula.Constraint);

            var independentReferents = IndependentBoundReferents(constraintFormula, source);
            return new ConstraintFormula(constraint, independentReferents, source);
        }

        public override Formula Visit(ProjectionFormula projectionFormula)
        {
            var source = Visit(projectionFormula.Source);
            var boundReferents = projectionFormula.BoundReferents;
            // A projection without a source keeps its original bound referents.
            if (projectionFormula.Source != null)
                boundReferents = IndependentBoundReferents(projectionFormula, source);

            return new ProjectionFormula(projectionFormula.Referent,
                                         projectionFormula.Term,
                                         projectionFormula.UnaryPredicate,
                                         projectionFormula.ReferentFunction,
                                         boundReferents,
                                         source);
        }

        private Set<Referent> BoundReferents(Formula formula, Formula sourceFormula)
        {
            var freeReferents = new FreeReferentsCollector().Collect(formula);
            var sourceFreeReferents = new FreeReferentsCollector().Collect(sourceFormula);
            // Example: if the source has free referents {a, b, c} and the formula has {a}, then
            // {b, c} are bound by the formula.
            var boundReferents = sourceFreeReferents.Subtract(freeReferents);
            return boundReferents;
        }

        private Set<Referent> IndependentBoundReferents(Formula formula, Formula sourceFormula)
        {
            var freeReferents = new FreeReferentsCollector().Collect(formula);
            var sourceFreeReferents = new FreeReferentsCollector().Collect(sourceFormula);
            var boundReferents = sourceFreeReferents.Subtract(freeReferents);

            var dependencies = m_dependencyCollector.Collect(sourceFormula);
            var independentBoundReferents = new Set<Referent>();
            foreach (var boundReferent in boundReferents)
            {
                // A bound referent is dropped when the dependencies collected from the source tie
                // it to any of the formula's free referents. Example: if b and c are bound, a is
                // free and c depends on a, the result is {b}.
                var isDependent = DependencyCollector.IsDependentOn(boundReferent, freeReferents, dependencies);
                if (!isDependent)
                    independentBoundReferents.Add(boundReferent);
            }
            return independentBoundReferents;
        }
    }
}

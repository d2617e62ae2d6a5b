/*
 * Prunes aggregations whose results nothing around them uses, walking the formula tree top-down
 * with a set of referents that the surrounding context still needs. Each composite node hands its
 * children a fresh optimizer whose needed set is widened by the referents the node itself or a
 * sibling subtree uses. A non-existential aggregation whose aggregate referent is not in that set
 * becomes TrueFormula, and a left join whose right side adds no needed referent collapses to its
 * left side. The rebuilt tree is then passed to JoinFormulaOptimizer.
 */
using System.Collections.Generic;

using Jalrelix.Logic;
using Jalrelix.Utility;

namespace Jalrelix.LogicProcessing
{
    public class AggregationOptimizer : FormulaMapper
    {
        /// <summary>
        /// Referents needed outside the subtree this optimizer visits; only assigned in the
        /// constructor, so each child scope gets a new optimizer rather than a changed list.
        /// </summary>
        private IList<Referent> m_referents;

        public AggregationOptimizer(IEnumerable<Referent> referents)
        {
            m_referents = referents.CreateList<Referent>();
        }

        /// <summary>
        /// The pruning pass must run first, so JoinFormulaOptimizer receives its output, including
        /// any TrueFormula left where an aggregation was dropped.
        /// </summary>
        public Formula Optimize(Formula formula)
        {
            var optimizedFormula = Visit(formula);
            return new JoinFormulaOptimizer().Optimize(optimizedFormula);            
        }

        public override Formula Visit(AggregationFormula aggregateFormula)
        {
            // Only a non-existential aggregation whose aggregate referent nobody outside needs is
            // dropped; one marked Exists is kept even when its result is unused.
            if (!aggregateFormula.Exists && !m_referents.Contains(aggregateFormula.AggregateReferent))
            {
                return TrueFormula.GetInstance();
            }
            // Bound referents and Referent are local to the source, so outer needs with the same
            // names are removed; Referent is needed inside only when the aggregate referent is
            // needed outside. Example: needed {s, a}, AggregateReferent s, Referent r,
            // BoundReferentsAndReferent {b, r} gives {s, a}, then {s, a, r}.
            IEnumerable<Referent> optimizedReferents = m_referents.Subtract(aggregateFormula.BoundReferentsAndReferent);
            if (m_referents.Contains(aggregateFormula.AggregateReferent))
            {
                optimizedReferents = optimizedReferents.Add(aggregateFormula.Referent);
            }
            AggregationOptimizer optimizer = new AggregationOptimizer(optimizedReferents);
            return new AggregationFormula(aggregateFormula.Operator,
                                          aggregateFormula.Exists,
                                          aggregateFormula.AggregateReferent,
                                          aggregateFormula.Referent,
                                          aggregateFormula.BoundReferents,
                                          aggregateFormula.MinRank,
                                          aggregateFormula.MaxRank,
                                          optimizer.Visit(aggregateFormula.Source));
        }

        public override Formula Visit(ConstraintFormula constraintFormula)
        {
            // Referents the constraint mentions count as needed within its source, since the
            // constraint is checked against them; the constraint itself is not visited.
            IEnumerable<Referent> referentsForConstraint = m_referents.Union(new FreeReferentsCollector().Collect(constraintFormula.Constraint));
            var constraintOptimizer = new AggregationOptimizer(referentsForConstraint);
            return FormulaBuilder.CreateConstraintFormula(constraintFormula.Constraint, 
                                             constraintFormula.BoundReferents, 
                                             constraintOptimizer.Visit(constraintFormula.Source));
        }

        public override Formula Visit(JoinFormula joinFormula)
        {
            var leftFormula = joinFormula.Left;
            var rightFormula = joinFormula.Right;

            var leftFreeReferents = new FreeReferentsCollector().Collect(leftFormula);
            var rightFreeReferents = new FreeReferentsCollector().Collect(rightFormula);

            // Each side is optimized with the other side's free referents added, because a
            // referent shared across the join matters even if the outer context ignores it.
            // Example: needed {}, left free {x, c}, right free {x}: the left keeps aggregations
            // producing x, the right those producing x or c.
            return FormulaBuilder.CreateJoin(new AggregationOptimizer(m_referents.Union(rightFreeReferents)).Visit(leftFormula),
                                                          new AggregationOptimizer(m_referents.Union(leftFreeReferents)).Visit(rightFormula));
        }

        public override Formula Visit(LeftJoinFormula leftJoinFormula)
        {
            Formula leftFormula = leftJoinFormula.Left;
            Formula rightFormula = leftJoinFormula.Right;

            var leftFreeReferents = new FreeReferentsCollector().Collect(leftFormula);
            var rightFreeReferents = new FreeReferentsCollector().Collect(rightFormula);

            // The right side is dropped when no referent it adds beyond the left's is needed.
            // Example: left free {x}, right free {x, y}, needed {z}: {y} intersected with {z} is
            // empty, so the left is optimized with the current set alone.
            if (rightFreeReferents.Subtract(leftFreeReferents).Intersect(m_referents).IsEmpty)
            {
                return Visit(leftFormula);
            }

            return new LeftJoinFormula(new AggregationOptimizer(m_referents.Union(rightFreeReferents)).Visit(leftFormula), 
                                                   new AggregationOptimizer(m_referents.Union(leftFreeReferents)).Visit(rightFormula));
        }

        public override Formula Visit(OrFormula orFormula)
        {
            Formula leftFormula = orFormula.Left;
            Formula rightFormula = orFormula.Right;
            // The disjunction is rebuilt from its optimized branches.
            return new OrFormula(new AggregationOptimizer(m_referents).Visit(leftFormula),
                                 new AggregationOptimizer(m_referents).Visit(rightFormula));
        }

        public override Formula Visit(ProjectionFormula projectionFormula)
        {
            Set<Referent> referents = new Set<Referent>();
            referents.AddRange(m_referents);
            // The term is evaluated over the source, so referents free in the term are added to
            // the needed set before the source is visited.
            referents.AddRange(new TermFreeReferentsCollector().Collect(projectionFormula.Term));
            return new ProjectionFormula(projectionFormula.Referent,
                                         projectionFormula.Term,
                                         projectionFormula.UnaryPredicate,
                                         projectionFormula.ReferentFunction,
                                         projectionFormula.BoundReferents,
                                         new AggregationOptimizer(referents).Visit(projectionFormula.Source));
        }
    }
}

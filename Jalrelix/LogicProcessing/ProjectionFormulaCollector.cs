/*
 * Finds every ProjectionFormula in a formula tree, searching the sources of aggregations,
 * constraints and projections and both sides of joins, left joins and disjunctions. Results come
 * in pre-order: a projection precedes those nested in its source, and left subtrees precede right
 * ones. Each visit builds a new list, so no list is shared between calls.
 * CollectProjectionReferents reduces the list to the set of projected referents.
 */
using System.Collections.Generic;

using Jalrelix.Logic;
using Jalrelix.Utility;

namespace Jalrelix.LogicProcessing
{
    public class ProjectionFormulaCollector : FormulaVisitor<List<ProjectionFormula>>
    {
        public ProjectionFormulaCollector()
        {
        }

        public IEnumerable<Referent> CollectProjectionReferents(Formula formula)
        {
            // Several projections of the same referent contribute it once, since the results go
            // into a set.
            Set<Referent> projectionFormulas = new Set<Referent>();
            foreach (var projectionFormula in Collect(formula))
            {
                projectionFormulas.Add(projectionFormula.Referent);
            }
            return projectionFormulas;
        }

        public IEnumerable<ProjectionFormula> Collect(Formula formula)
        {
            return Visit(formula);
        }

        /// <summary>
        /// Leaves contain no projections and yield empty lists.
        /// </summary>
        public override List<ProjectionFormula> Visit(TrueFormula trueFormula)
        {
            return new List<ProjectionFormula>();
        }

        public override List<ProjectionFormula> Visit(AggregationFormula aggregateFormula)
        {
            return Visit(aggregateFormula.Source);
        }

        public override List<ProjectionFormula> Visit(BinaryPredicate binaryPredicate)
        {
            return new List<ProjectionFormula>();
        }

        public override List<ProjectionFormula> Visit(ComparisonFormula comparisonFormula)
        {
            return new List<ProjectionFormula>();
        }

        public override List<ProjectionFormula> Visit(ConstraintFormula constraintFormula)
        {
            // Only the source is searched; the constraint formula is not.
            return Visit(constraintFormula.Source);
        }

        public override List<ProjectionFormula> Visit(JoinFormula joinFormula)
        {
            var pfLeft = new List<ProjectionFormula>();
            pfLeft.AddRange(Visit(joinFormula.Left));
            pfLeft.AddRange(Visit(joinFormula.Right));
            return pfLeft;
        }

        public override List<ProjectionFormula> Visit(LeftJoinFormula leftJoinFormula)
        {
            var pfLeft = new List<ProjectionFormula>();
            pfLeft.AddRange(Visit(leftJoinFormula.Left));
            pfLeft.AddRange(Visit(leftJoinFormula.Right));
            return pfLeft;
        }

        public override List<ProjectionFormula> Visit(OrFormula orFormula)
        {
            var pfLeft = new List<ProjectionFormula>();
            pfLeft.AddRange(Visit(orFormula.Left));
            pfLeft.AddRange(Visit(orFormula.Right));
            return pfLeft;
        }

        public override List<ProjectionFormula> Visit(ProjectionFormula projectionFormula)
        {
            var pfLeft = new List<ProjectionFormula>();
            // The projection itself comes first, then those found in its source.
            pfLeft.Add(projectionFormula);
            pfLeft.AddRange(Visit(projectionFormula.Source));
            return pfLeft;
        }

        public override List<ProjectionFormula> Visit(UnaryPredicateFormula unaryPredicateFormula)
        {
            return new List<ProjectionFormula>();
        }
    }
}

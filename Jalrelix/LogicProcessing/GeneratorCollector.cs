/*
 * Rewrites a formula tree into a reduced formula by dropping or shrinking nodes. Comparisons and
 * non-exists aggregations become TrueFormula, and a left join keeps only its left side.
 * Constraint, projection and exists-aggregation nodes are rebuilt over their rewritten source,
 * with bound referents narrowed to the free referents that source still has. Collect starts the
 * Visit dispatch inherited from FormulaMapper, and each override recurses into its source before
 * deciding what to keep.
 */
using Jalrelix.Logic;
using Jalrelix.Utility;
using System;

namespace Jalrelix.LogicProcessing
{
    /// <summary>
    /// Description: The GeneratorCollector class determines the minimal formula such that
    ///              the witness formula implies the given formula.
    /// </summary>
    public class GeneratorCollector : FormulaMapper
    {

        public GeneratorCollector()
        {
            
        }

        /// <summary>
        /// The result may be the input node itself, a rebuilt node, or TrueFormula.
        /// </summary>
        public Formula Collect(Formula formula)
        {
            return Visit(formula);
        }



        public override Formula Visit(ComparisonFormula comparisonFormula)
        {
            // Every comparison is dropped by replacing it with TrueFormula.
            return TrueFormula.GetInstance();
        }

        public override Formula Visit(ConstraintFormula constraintFormula)
        {
            Formula newSource = Visit(constraintFormula.Source);
            Set<Referent> sourceFreeReferents = new FreeReferentsCollector().Collect(newSource);
            // If rewriting left the source equal to the original, the original node is returned as
            // is and no new node is built.
            if (newSource.Equals(constraintFormula.Source))
            {
                return constraintFormula;
            }
            // The constraint is limited to the referents the new source still has free, and the
            // bound referents are cut down to that same set.
            return new ConstraintFormula(new FormulaLimiter(sourceFreeReferents).Limit(constraintFormula.Constraint), constraintFormula.BoundReferents.Intersect(sourceFreeReferents), newSource);
        }

        public override Formula Visit(ProjectionFormula projectionFormula)
        {
            Formula newSource = Visit(projectionFormula.Source);
            Set<Referent> sourceFreeReferents = new FreeReferentsCollector().Collect(newSource);
            Set<Referent> termFreeRferents = new TermFreeReferentsCollector().Collect(projectionFormula.Term);
            // The projection can only be kept if every referent its term uses is still free in the
            // new source. Otherwise it is dropped and only the rewritten source is returned.
            if (!termFreeRferents.IsSubsetOf(sourceFreeReferents))
            {
                return newSource;
            }
            return new ProjectionFormula(projectionFormula.Referent, projectionFormula.Term, projectionFormula.UnaryPredicate, projectionFormula.ReferentFunction, projectionFormula.BoundReferents.Intersect(sourceFreeReferents), newSource);
        }

        public override Formula Visit(LeftJoinFormula leftJoinFormula)
        {
            // The right side is discarded entirely.
            return Visit(leftJoinFormula.Left);
        }

        public override Formula Visit(AggregationFormula aggregateFormula)
        {
            // Only exists aggregations survive. Any other aggregation becomes TrueFormula.
            if (aggregateFormula.Exists)
            {
                Formula newSource = Visit(aggregateFormula.Source);
                Set<Referent> sourceFreeReferents = new FreeReferentsCollector().Collect(newSource);
                // The aggregation is rebuilt only while its Referent is still free in the new
                // source. Otherwise its rewritten source takes its place.
                if (sourceFreeReferents.Contains(aggregateFormula.Referent))
                {
                    return new AggregationFormula(aggregateFormula.Operator, aggregateFormula.Exists, aggregateFormula.AggregateReferent, aggregateFormula.Referent, aggregateFormula.BoundReferents.Intersect(sourceFreeReferents), aggregateFormula.MinRank, aggregateFormula.MaxRank, newSource);
                }
                return newSource;
            }
            return TrueFormula.GetInstance();
        }

        
    }
}

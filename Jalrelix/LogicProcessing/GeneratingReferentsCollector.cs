/*
 * Narrows free-referent collection to the referents a formula generates, as
 * DoesGeneratorCoverFormula needs: comparisons and non-existential aggregations generate none, a
 * disjunction only what both branches generate, and a left join only what its left side does.
 * Other node kinds use FreeReferentsCollector.
 */
using Jalrelix.Logic;
using Jalrelix.Utility;

namespace Jalrelix.LogicProcessing
{
    public class GeneratingReferentsCollector : FreeReferentsCollector
    {
        public override Set<Referent> Visit(ComparisonFormula comparisonFormula)
        {
            return new Set<Referent>();
        }

        public override Set<Referent> Visit(AggregationFormula aggregateFormula)
        {
            Set<Referent> generatingReferents = new Set<Referent>();
            if (aggregateFormula.Exists)
            {
                // Example: source {x, r, b}, bound {b}, Referent r, aggregate referent s gives {x,
                // s}.
                generatingReferents.AddRange(Visit(aggregateFormula.Source));
                generatingReferents.RemoveRange(aggregateFormula.BoundReferents);
                generatingReferents.Remove(aggregateFormula.Referent);
                generatingReferents.Add(aggregateFormula.AggregateReferent);
            }
            return generatingReferents;
        }

        public override Set<Referent> Visit(OrFormula orFormula)
        {
            var referentsLeft = Visit(orFormula.Left);
            referentsLeft = referentsLeft.Intersect(Visit(orFormula.Right));
            return referentsLeft;
        }

        public override Set<Referent> Visit(LeftJoinFormula leftJoinFormula)
        {
            return Visit(leftJoinFormula.Left);
        }
    }
}

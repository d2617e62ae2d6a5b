/*
 * Collects a formula's free referents while leaving out those that aggregations and projections
 * bind, so an aggregation reports the outer referents its source depends on.
 */
using Jalrelix.Logic;
using Jalrelix.Utility;

namespace Jalrelix.LogicProcessing
{
    public class IndependentReferentsCollector : FreeReferentsCollector
    {
        public override Set<Referent> Visit(AggregationFormula aggregateFormula)
        {
            Set<Referent> freeReferentsSource = new Set<Referent>();
            freeReferentsSource.AddRange(Visit(aggregateFormula.Source));
            // Example: source free {x, r, b} with bound {b} and Referent r gives {x}; the
            // aggregate referent is not added here.
            freeReferentsSource.RemoveRange(aggregateFormula.BoundReferents);

            freeReferentsSource.Remove(aggregateFormula.Referent);
            return freeReferentsSource;
        }

        public override Set<Referent> Visit(ProjectionFormula projectionFormula)
        { 
            // The projection's own Referent and term are not added, only the source's free
            // referents minus the bound ones.
            Set<Referent> freeReferents = Visit(projectionFormula.Source);
            freeReferents.RemoveRange(projectionFormula.BoundReferents);
            return freeReferents;
        }
    }
}

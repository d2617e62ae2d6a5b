/*
 * Removes the aggregation that produces one referent, replacing it with its own source. On the way
 * there, each constraint drops the parts that mention that referent.
 */
using Jalrelix.Logic;
using Jalrelix.Utility;

namespace Jalrelix.LogicProcessing
{
    public class FormulaDriller : FormulaMapper
    {
        private readonly Referent m_referentToDrillThrough;

        public FormulaDriller(Referent referentToDrillThrough)
        {
            m_referentToDrillThrough = referentToDrillThrough;
        }

        public Formula Drill(Formula formula)
        {
            return Visit(formula);
        }

        public override Formula Visit(AggregationFormula aggregateFormula)
        {
            if (aggregateFormula.AggregateReferent.Equals(m_referentToDrillThrough))
                return aggregateFormula.Source;
            // An aggregation that does not match is returned as is, and its source is not
            // searched.
            return aggregateFormula;
        }

        public override Formula Visit(ConstraintFormula constraintFormula)
        {
            var referents = new FreeReferentsCollector().Collect(constraintFormula.Constraint);
            // The constraint keeps only atoms whose free referents lie among its own, minus the
            // drilled referent, so any predicate or comparison using the drilled referent becomes
            // True. Only the source is drilled further.
            return new ConstraintFormula(new FormulaLimiter(referents.Subtract(m_referentToDrillThrough)).Limit(constraintFormula.Constraint),
                                         constraintFormula.BoundReferents,
                                         Visit(constraintFormula.Source));
        }
    }
}

using Jalrelix.Logic;
using Jalrelix.Utility;
using System.Collections.Generic;

namespace Jalrelix.LogicProcessing
{
    /// <summary>
    /// A visitor to collect all aggregate formulae from a formula tree.
    /// 
    /// Note: the same implements of aggregations may have different referents, and should not be eliminated.
    /// </summary>
    public class AggregationFormulaCollector : FormulaVisitor<List<AggregationFormula>>
    {
        /// <summary>
        /// Whether only the outermost aggregations are collected.
        /// </summary>
        private bool m_topLevelOnly;

        /// <summary>
        /// With topLevelOnly true, an aggregation's source is not searched, so nested aggregations
        /// are left out.
        /// </summary>
        public AggregationFormulaCollector(bool topLevelOnly)
        {
            m_topLevelOnly = topLevelOnly;
        }

        /// <summary>
        /// Collects the aggregated referents in the result.
        /// </summary>
        /// <param name="formula">The formula from which the aggregate referents are collected.</param>
        /// <returns>The aggregated referents in the given formula.</returns>
        public IEnumerable<Referent> CollectAggregateReferents(Formula formula)
        {
            // A Set is used, so an aggregate referent that appears in several collected
            // aggregations is returned once.
            Set<Referent> referents = new Set<Referent>();
            foreach (AggregationFormula aggregateFormula in Collect(formula))
            {
                referents.Add(aggregateFormula.AggregateReferent);
            }
            return referents;
        }

        /// <summary>
        /// Collects all aggregation formula.
        /// </summary>
        /// <param name="formula">The formula on which to collect.</param>
        /// <returns>A List of aggregations in a formula.</returns>
        public IEnumerable<AggregationFormula> Collect(Formula formula)
        {
            return Visit(formula);
        }

        /// <summary>
        /// Returns the first collected aggregation whose aggregate referent equals the argument, in
        /// visit order (outer before inner, left before right), or null if there is none.
        /// </summary>
        public AggregationFormula FindAggregateFormula(Formula formula, Referent referent)
        {
            IEnumerable<AggregationFormula> aggFormulae = Collect(formula);
            foreach(AggregationFormula aggFormula in aggFormulae)
            {
                if(aggFormula.AggregateReferent.Equals(referent))
                    return aggFormula;
            }
            return null;
        }
       

            
        #region Visitor
        public override List<AggregationFormula> Visit(TrueFormula trueFormula)
        {
            return new List<AggregationFormula>();
        }

        public override List<AggregationFormula> Visit(AggregationFormula aggregateFormula)
        {
            // The aggregation is placed ahead of any nested ones found in its source.
            List<AggregationFormula> result = new List<AggregationFormula>();
            result.Add(aggregateFormula);

            //aggregation is trasitive, so we continue drilling into the source
            if (!m_topLevelOnly)
                result.AddRange(Visit(aggregateFormula.Source));

            return result;
        }

        public override List<AggregationFormula> Visit(BinaryPredicate binaryPredicate)
        {
            return new List<AggregationFormula>();
        }

        public override List<AggregationFormula> Visit(ComparisonFormula comparisonFormula)
        {
            return new List<AggregationFormula>();
        }

        public override List<AggregationFormula> Visit(ConstraintFormula constraintFormula)
        {
            // Only the source is searched; the constraint formula itself is not visited.
            return Visit(constraintFormula.Source);
        }

        public override List<AggregationFormula> Visit(JoinFormula joinFormula)
        {
            List<AggregationFormula> result = new List<AggregationFormula>();
            result.AddRange(Visit(joinFormula.Left));
            result.AddRange(Visit(joinFormula.Right));
            return result;
        }

        public override List<AggregationFormula> Visit(LeftJoinFormula leftJoinFormula)
        {
            List<AggregationFormula> result = new List<AggregationFormula>();
            // Both sides of the left join are searched, even though only the left side is
            // required.
            result.AddRange(Visit(leftJoinFormula.Left));
            result.AddRange(Visit(leftJoinFormula.Right));
            return result;
        }

        public override List<AggregationFormula> Visit(OrFormula orFormula)
        {
            List<AggregationFormula> result = new List<AggregationFormula>();
            result.AddRange(Visit(orFormula.Left));
            result.AddRange(Visit(orFormula.Right));
            return result;
        }

        public override List<AggregationFormula> Visit(ProjectionFormula projectionFormula)
        {
            // Only the source is searched; the projected term is not visited.
            return Visit(projectionFormula.Source);
        }

        public override List<AggregationFormula> Visit(UnaryPredicateFormula unaryPredicateFormula)
        {
            return new List<AggregationFormula>();
        }


        #endregion
    }
}

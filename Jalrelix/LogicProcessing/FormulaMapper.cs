/*
 * Identity transformation over the formula tree that derived passes override node by node. Leaf
 * formulas come back as the same instance, while every composite node is rebuilt from its
 * recursively mapped children, so a subclass that changes one node kind still gets new nodes along
 * the path above it. Dispatch goes through the protected Visit(Formula), which calls back into the
 * node's own Visit.
 */
using Jalrelix.Logic;

namespace Jalrelix.LogicProcessing
{
    public class FormulaMapper : FormulaVisitor<Formula>
    {
        protected override Formula Visit(Formula formula)
        {
            // A null child maps to null, so overrides need no null checks on sources or sides.
            if (formula == null)
                return null;

            return formula.Visit(this);
        }

        /// <summary>
        /// Leaves hold no subformulas, so they are returned as is rather than copied.
        /// </summary>
        public override Formula Visit(TrueFormula trueFormula)
        {
            return trueFormula;
        }

        public override Formula Visit(UnaryPredicateFormula unaryPredicateFormula)
        {
            return unaryPredicateFormula;
        }

        public override Formula Visit(BinaryPredicate binaryPredicate)
        {
            return binaryPredicate;
        }

        public override Formula Visit(ComparisonFormula comparisonFormula)
        {
            return comparisonFormula;
        }

        public override Formula Visit(ConstraintFormula constraintFormula)
        {
            // The constraint is itself a formula and goes through the same mapping as the source.
            var mappedConstraint = Visit(constraintFormula.Constraint);
            var mappedSource = Visit(constraintFormula.Source);

            return new ConstraintFormula(mappedConstraint, constraintFormula.BoundReferents, mappedSource);
        }

        public override Formula Visit(ProjectionFormula projectionFormula)
        {
            // Only the source is mapped; referent, term, predicate, function and bound referents
            // are copied as they stand.
            var mappedSource = Visit(projectionFormula.Source);

            return new ProjectionFormula(
                projectionFormula.Referent, 
                projectionFormula.Term, 
                projectionFormula.UnaryPredicate, 
                projectionFormula.ReferentFunction, 
                projectionFormula.BoundReferents, 
                mappedSource
            );
        }

        public override Formula Visit(AggregationFormula aggregateFormula)
        {
            // Operator, flags, referents and ranks are carried over unchanged around the mapped
            // source.
            var mappedSource = Visit(aggregateFormula.Source);

            return new AggregationFormula(
                aggregateFormula.Operator, 
                aggregateFormula.Exists, 
                aggregateFormula.AggregateReferent, 
                aggregateFormula.Referent, 
                aggregateFormula.BoundReferents, 
                aggregateFormula.MinRank,
                aggregateFormula.MaxRank,
                mappedSource
            );
        }

        public override Formula Visit(JoinFormula joinFormula)
        {
            var mappedLeft = Visit(joinFormula.Left);
            var mappedRight = Visit(joinFormula.Right);

            return new JoinFormula(mappedLeft, mappedRight);
        }

        public override Formula Visit(OrFormula orFormula)
        {
            var mappedLeft = Visit(orFormula.Left);
            var mappedRight = Visit(orFormula.Right);

            return new OrFormula(mappedLeft, mappedRight);
        }

        public override Formula Visit(LeftJoinFormula leftJoinFormula)
        {
            var mappedLeft = Visit(leftJoinFormula.Left);
            var mappedRight = Visit(leftJoinFormula.Right);
            return new LeftJoinFormula(mappedLeft, mappedRight);
        }
    }
}

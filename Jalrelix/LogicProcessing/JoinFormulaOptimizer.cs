namespace Jalrelix.LogicProcessing
{
    using Logic;

    // a formula mapper that attempts to optimize away join formulas where one of the arguments is logically implied by the other.
    public class JoinFormulaOptimizer
        : FormulaMapper
    {
        // constructor
        public JoinFormulaOptimizer()
        {
        }

        // optimize a given formula
        public Formula Optimize( Formula formula )
        {
            return Visit( formula );
        }

        // remap join formula
        public override Formula Visit( JoinFormula joinFormula )
        {
            // The children are optimized first, so implication is tested on already reduced
            // operands, and nested redundant joins collapse bottom-up.
            Formula left = Visit( joinFormula.Left );
            Formula right = Visit( joinFormula.Right );
            // Right is tested first; when each side implies the other, the right operand is the
            // one kept.
            if (Implies( right, left ))
            {
                return right;
            }
            else if (Implies( left, right ))
            {
                return left;
            }
            return new JoinFormula( left, right );
        }

        // remap left join formula
        public override Formula Visit( LeftJoinFormula leftJoinFormula )
        {
            Formula left = Visit( leftJoinFormula.Left );
            Formula right = Visit( leftJoinFormula.Right );
            // Only left implying right is checked. The left side is kept and an implied right side
            // is dropped, while a right side that implies the left never removes the left.
            if (Implies( left, right ))
            {
                return left;
            }
            return new LeftJoinFormula( left, right );
        }

        // remap constraint formula
        public override Formula Visit( ConstraintFormula constraintFormula )
        {
            Formula constraint = Visit( constraintFormula.Constraint );
            Formula source = Visit( constraintFormula.Source );
            // A constraint already implied by its source is dropped together with its bound
            // referent list, and only the source is returned.
            if (Implies( source, constraint ))
            {
                return source;
            }
            return new ConstraintFormula( constraint, constraintFormula.BoundReferents, source );
        }

        // return true if condition implies consequence based on logical implication checking
        private bool Implies( Formula condition, Formula consequence )
        {
            // A new checker is built for every test, with the condition as its premise.
            ImplicationChecker checker = new ImplicationChecker( condition );
            return checker.Implies( consequence );
        }

    };
}

/*
 * Decides whether a consequence formula is implied by a condition given at construction. The
 * constructor gathers antecedents from the condition with ImplicationsCollector and also keeps
 * their ToString forms. Implies first looks for an exact textual match among those strings. If
 * none is found, it dispatches on the consequence's type. Leaf types match an antecedent of the
 * same type with equal parts. Join, left join and or formulas recurse through Implies. Constraint,
 * projection and aggregation formulas build fresh checkers on antecedent parts to test their
 * sources and constraints.
 */
using Jalrelix.Logic;
using Jalrelix.Utility;

namespace Jalrelix.LogicProcessing
{
    /// <summary>
    /// Checks if a formula in form minimized conjunctive normal form implies another.
    /// </summary>
    public class ImplicationChecker : FormulaVisitor<bool>
    {

        #region Private/protected variables
        /// <summary>
        /// These are the antecedent formulas from the condition, used by the type-specific visits
        /// for structural matching.
        /// </summary>
        private Set<Formula> m_antecedents;
        /// <summary>
        /// These hold the ToString forms of the antecedents, compared against the consequence's
        /// text in Implies.
        /// </summary>
        private Set<string> m_antecedentStrings;
        #endregion

        #region Constructors
        /// <summary>
        /// Checks if an antecedent implies a consequence.
        /// </summary>
        /// <param name="condition">The root of implication.</param>
        public ImplicationChecker(Formula condition)
        {
            new FreeReferentsCollector().Collect(condition); 
            m_antecedents = new ImplicationsCollector().Collect(condition);
            m_antecedentStrings = new Set<string>();
            foreach (Formula antecedent in m_antecedents)
            {
                m_antecedentStrings.Add(antecedent.ToString());
            }
        }
        #endregion
   

        /// <summary>
        /// Checks if this antecedent implies another condition.
        /// </summary>
        /// <param name="consequence">The condition being implied.</param>
        /// <returns>True if this antecedent implies the condition.</returns>
        public bool Implies(Formula consequence)
        {
            // This is a fast path: a consequence whose text equals any antecedent's text is
            // implied with no structural check.
            string consequenceString = consequence.ToString();
            foreach (string antecedent in m_antecedentStrings)
            {
                if (antecedent.Equals(consequenceString))
                {
                    return true;
                }
            }
            
            // Visit is used only when no antecedent string matched.
            return Visit(consequence);
        }

        public override bool Visit(TrueFormula trueFormula)
        {
            // TrueFormula is implied by any condition, even one with no antecedents.
            return true;
        }

        public override bool Visit(UnaryPredicateFormula unaryPredicateFormula)
        {
            foreach (Formula antecedent in m_antecedents)
            {
                UnaryPredicateFormula unaryPredicate = antecedent as UnaryPredicateFormula;
                if (unaryPredicate != null)
                {
                    // Predicate and referent must both be equal, so P(x) does not imply P(y).
                    if (unaryPredicateFormula.Predicate.Equals(unaryPredicate.Predicate) && unaryPredicateFormula.Referent.Equals(unaryPredicate.Referent))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override bool Visit(BinaryPredicate binaryPredicate)
        {
            foreach (Formula antecedent in m_antecedents)
            {
                BinaryPredicate binaryPred = antecedent as BinaryPredicate;
                if (binaryPred != null)
                {
                    // The head and modifier referents are compared position by position, so R(a,b)
                    // does not match an antecedent R(b,a).
                    if (binaryPredicate.DbRelation.Equals(binaryPred.DbRelation) && binaryPredicate.HeadReferent.Equals(binaryPred.HeadReferent) && binaryPredicate.ModifierReferent.Equals(binaryPred.ModifierReferent))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override bool Visit(ComparisonFormula comparisonFormula)
        {
            foreach (Formula antecedent in m_antecedents)
            {
                ComparisonFormula compare = antecedent as ComparisonFormula;
                if (compare != null)
                {
                    // The operator and both terms must match exactly in order. For example, an
                    // antecedent x < 3 does not imply x < 5.
                    if (comparisonFormula.Opeartor.Equals(compare.Opeartor) && comparisonFormula.HeadTerm.Equals(compare.HeadTerm) && comparisonFormula.ModifierTerm.Equals(compare.ModifierTerm))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override bool Visit(JoinFormula joinFormula)
        {
            // Implies is called rather than Visit, so each child also gets the textual fast path.
            // For example, with antecedents {A, B}, Join(A, B) is true, but Join(A, C) is false
            // unless C matches some antecedent.
            return Implies(joinFormula.Left) && Implies(joinFormula.Right);
        }

        public override bool Visit(LeftJoinFormula leftJoinFormula)
        {
            // A left join is treated the same as an inner join: both sides must be implied.
            return Implies(leftJoinFormula.Left) && Implies(leftJoinFormula.Right);
        }

        public override bool Visit(OrFormula orFormula)
        {
            // For an or formula, it is enough that either side is implied.
            return Implies(orFormula.Left) || Implies(orFormula.Right);
        }

        public override bool Visit(ConstraintFormula constraintFormula)
        {
            foreach (Formula antecedent in m_antecedents)
            {
                ConstraintFormula constraintFormulaAnt = antecedent as ConstraintFormula;
                if (constraintFormulaAnt != null)
                {
                    // The antecedent may bind fewer referents than the consequence. Its constraint
                    // and source must each imply the consequence's, and each of those checks uses
                    // a new checker built from the antecedent's part.
                    if (constraintFormulaAnt.BoundReferents.IsSubsetOf(constraintFormula.BoundReferents) && new ImplicationChecker(constraintFormulaAnt.Constraint).Implies(constraintFormula.Constraint) && new ImplicationChecker(constraintFormulaAnt.Source).Implies(constraintFormula.Source))
                    {
                        return true;                  
                    }
                }
            }
            return false;
        }

        public override bool Visit(ProjectionFormula projectionFormula)
        {
            foreach (Formula antecedent in m_antecedents)
            {
                ProjectionFormula projectionFormulaAnt = antecedent as ProjectionFormula;
                if (projectionFormulaAnt != null)
                {
                    // The terms are compared by their text and the referent functions by Name, not
                    // by object equality. The source check goes in one direction only.
                    if (projectionFormula.Referent.Equals(projectionFormulaAnt.Referent) && projectionFormula.Term.ToString().Equals(projectionFormulaAnt.Term.ToString()) && projectionFormula.ReferentFunction.Name.Equals(projectionFormulaAnt.ReferentFunction.Name) && projectionFormula.UnaryPredicate.Equals(projectionFormulaAnt.UnaryPredicate) && projectionFormulaAnt.BoundReferents.IsSubsetOf(projectionFormula.BoundReferents) && new ImplicationChecker(projectionFormulaAnt.Source).Implies(projectionFormula.Source))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override bool Visit(AggregationFormula aggregateFormula)
        {
            foreach (Formula antecedent in m_antecedents)
            {
                AggregationFormula aggregateAnt = antecedent as AggregationFormula;
                if (aggregateAnt != null)
                {
                    if (aggregateFormula.Operator.Equals(aggregateAnt.Operator))
                    {
                        if (aggregateFormula.Exists.Equals(aggregateAnt.Exists) && aggregateFormula.AggregateReferent.Equals(aggregateAnt.AggregateReferent) && aggregateFormula.Referent.Equals(aggregateAnt.Referent))
                        {
                            if (aggregateFormula.MinRank.Equals(aggregateAnt.MinRank))
                            {
                                // The two subset tests together require equal bound-referent sets.
                                // The two source checks require each source to imply the other, so
                                // the sources must be equivalent rather than merely stronger.
                                if (aggregateFormula.MaxRank.Equals(aggregateAnt.MaxRank) && aggregateAnt.BoundReferents.IsSubsetOf(aggregateFormula.BoundReferents) && aggregateFormula.BoundReferents.IsSubsetOf(aggregateAnt.BoundReferents) && new ImplicationChecker(aggregateAnt.Source).Implies(aggregateFormula.Source) && new ImplicationChecker(aggregateFormula.Source).Implies(aggregateAnt.Source))
                                {
                                    return true;
                                }
                            }
                        }
                    }

                }
            }
            return false;
        }


        
    }
}

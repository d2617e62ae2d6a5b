/*
 * Walks a logic formula tree and builds, for each referent, a constraint listing the MDX levels it
 * may take. The static Collect first gathers the formula's unary predicates per referent, then
 * visits the formula with them. A unary predicate formula yields its predicate's id levels from
 * the mapping, and an 'is' comparison narrows a referent to the level of one named member. Join,
 * left join, or and constraint formulas merge their children's results through Union. Aggregations
 * and projections pass through to their source, while binary predicates and true formulas add
 * nothing.
 */
using Jalrelix.Logic;
using Jalrelix.DatabaseMappings;
using Jalrelix.MDXAlgebra;
using Jalrelix.LogicProcessing;
using System;
using System.Collections.Generic;
using Jalrelix.Utility;

namespace Jalrelix.DatabaseConversion
{
    public class MDXLevelsSimpleCollector : FormulaVisitor<Dictionary<Referent, MDXLevelConstraint>>
    {
        public MDXLevelsSimpleCollector(MDXMapping mdxMapping, IDictionary<Referent, IUnaryPredicate> unaryPredicates)
        {
            m_mdxMapping = mdxMapping;
            // Kept so that 'is' comparisons can find the unary predicate bound to the referent
            // they test.
            m_unaryPredicates = DictionaryMethods.CreateDictionary(unaryPredicates);
        }

        public static IDictionary<Referent, MDXLevelConstraint> Collect(MDXMapping mdxMapping, Formula formula)
        {
            // Predicates are gathered over the whole formula before visiting, so an 'is'
            // comparison can resolve its referent even when the predicate formula sits in another
            // branch of the tree.
            IDictionary<Referent, IUnaryPredicate> collectedUnaryPredicates = new UnaryPredicateCollector(true, false).Collect(formula);
            return new MDXLevelsSimpleCollector(mdxMapping, collectedUnaryPredicates).Visit(formula);
        }

        public override Dictionary<Referent, MDXLevelConstraint> Visit(AggregationFormula aggregateFormula)
        {
            // Only the source can constrain levels, so the aggregation itself adds nothing.
            return Visit(aggregateFormula.Source);
        }

        public override Dictionary<Referent, MDXLevelConstraint> Visit(BinaryPredicate binaryPredicate)
        {
            // Binary predicates give no level information, so referents appearing only in them get
            // no entry.
            return new Dictionary<Referent, MDXLevelConstraint>();
        }

        public override Dictionary<Referent, MDXLevelConstraint> Visit(ConstraintFormula constraintFormula)
        {
            Dictionary<Referent, MDXLevelConstraint> left = Visit(constraintFormula.Source);
            Dictionary<Referent, MDXLevelConstraint> right = Visit(constraintFormula.Constraint);
            // The constraint side is merged exactly like a join's right operand.
            return Union(left, right);
        }

        public override Dictionary<Referent, MDXLevelConstraint> Visit(JoinFormula joinFormula)
        {
            Dictionary<Referent, MDXLevelConstraint> left = Visit(joinFormula.Left);
            Dictionary<Referent, MDXLevelConstraint> right = Visit(joinFormula.Right);
            return Union(left, right);
        }

        public override Dictionary<Referent, MDXLevelConstraint> Visit(LeftJoinFormula leftJoinFormula)
        {
            Dictionary<Referent, MDXLevelConstraint> left = Visit(leftJoinFormula.Left);
            Dictionary<Referent, MDXLevelConstraint> right = Visit(leftJoinFormula.Right);
            return Union(left, right);
        }
        
        public override Dictionary<Referent, MDXLevelConstraint> Visit(OrFormula orFormula)
        {
            Dictionary<Referent, MDXLevelConstraint> left = Visit(orFormula.Left);
            Dictionary<Referent, MDXLevelConstraint> right = Visit(orFormula.Right);
            // Both branches of an or are merged through the same Union as joins, so a referent
            // constrained in both gets the unified constraint.
            return Union(left, right);
        }

        public override Dictionary<Referent, MDXLevelConstraint> Visit(ProjectionFormula projectionFormula)
        {
            return Visit(projectionFormula.Source);
        }

        public override Dictionary<Referent, MDXLevelConstraint> Visit(TrueFormula trueFormula)
        {
            return new Dictionary<Referent, MDXLevelConstraint>();
        }

        public override Dictionary<Referent, MDXLevelConstraint> Visit(ComparisonFormula comparisonFormula)
        {
            // Only 'is' narrows a referent to a member's level; any other comparison
            // contributes no constraint rather than an error.
            if (comparisonFormula.Opeartor != ComparisonOperatorEnum.Is)
                return new Dictionary<Referent, MDXLevelConstraint>();

            // Every failed check below throws the same ArgumentException, so the message does not
            // say which part of the form was violated.
            ReferentFunctionTerm referentFunctionTerm = comparisonFormula.HeadTerm as ReferentFunctionTerm;
            if(referentFunctionTerm == null)
                throw new ArgumentException("Comparison formula with operator 'is' has to be of the form 'idReferentFunction is constant'", "comparisonFormula");

            IUnaryPredicate unaryPredicate;
            // TryGetValue leaves the out value null when the key is missing, so the null check
            // covers referents with no collected predicate.
            m_unaryPredicates.TryGetValue(referentFunctionTerm.Referent, out unaryPredicate);
            if(unaryPredicate == null)
                throw new ArgumentException("Comparison formula with operator 'is' has to be of the form 'idReferentFunction is constant'", "comparisonFormula");
            
            // The function must belong to the referent's predicate and must be an id function.
            ReferentFunction referentFunction = ReferentFunction.Find(unaryPredicate.ReferentFunctions, referentFunctionTerm.ReferentFunctionName);
            if(referentFunction == null)
                throw new ArgumentException("Comparison formula with operator 'is' has to be of the form 'idReferentFunction is constant'", "comparisonFormula");
            if(!referentFunction.IsId)
                throw new ArgumentException("Comparison formula with operator 'is' has to be of the form 'idReferentFunction is constant'", "comparisonFormula");

            ConstantTerm comparisonConstant = comparisonFormula.ModifierTerm as ConstantTerm;
            if(comparisonConstant == null)
                throw new ArgumentException("Comparison formula with operator 'is' has to be of the form 'idReferentFunction is constant'", "comparisonFormula");
            // The value has to be a string because it is parsed as an MDX member expression below.
            string comparisonConstantAsString = comparisonConstant.Value as string;
            if(comparisonConstantAsString == null)
                throw new ArgumentException("Comparison formula with operator 'is' has to be of the form 'idReferentFunction is constant'", "comparisonFormula");

            IEnumerable<MDXLevelDesc> idLevels = m_mdxMapping.GetUnaryPredicateMapping(unaryPredicate).IdLevels;
            // Exactly one id level is accepted; a mapping with zero or two id levels throws, since
            // the member's level is resolved relative to a single id level.
            if(idLevels.Count() > 1 || idLevels.Count() == 0)
                throw new ArgumentException("Comparison formula with operator 'is' has to be of the form 'idReferentFunction is constant'", "comparisonFormula");
            
            MDXLevelDesc firstIdLevel = idLevels.TheOne();
            MDXMemberExpression memberExpression = new MDXMemberExpression(comparisonConstantAsString);
            MDXLevelDesc level = memberExpression.Level(firstIdLevel);
            Referent referent = referentFunctionTerm.Referent;
            // Unlike a unary predicate formula, the result here holds only the one level the
            // member belongs to.
            MDXLevelConstraint constraint = new MDXLevelConstraint(new MDXLevelDesc[] { level }, referent);

            Dictionary<Referent, MDXLevelConstraint> retVal = new Dictionary<Referent, MDXLevelConstraint>();
            retVal[referent] = constraint;

            return retVal;
        }

        public override Dictionary<Referent, MDXLevelConstraint> Visit(UnaryPredicateFormula unaryPredicateFormula)
        {
            UnaryPredicateMDXMapping unaryPredicateMapping = m_mdxMapping.GetUnaryPredicateMapping(unaryPredicateFormula.Predicate);
            var constraint = new MDXLevelConstraint(unaryPredicateMapping.IdLevels, unaryPredicateFormula.Referent);
            Dictionary<Referent, MDXLevelConstraint> retVal = new Dictionary<Referent, MDXLevelConstraint>();
            // The stored constraint comes from IdLevelsToConstraint, which looks up the
            // predicate's mapping again and uses all its id levels.
            retVal[unaryPredicateFormula.Referent] = IdLevelsToConstraint(unaryPredicateFormula.Predicate, unaryPredicateFormula.Referent);
            return retVal;
        }

        /// <summary>
        /// Builds a fresh dictionary, leaving both inputs unchanged; keys only on one side are
        /// copied as they are, and keys on both sides are unified. For example left {r: A} and
        /// right {r: B, s: C} give {r: Unify(A, B), s: C}.
        /// </summary>
        private static Dictionary<Referent, MDXLevelConstraint> Union(Dictionary<Referent, MDXLevelConstraint> leftResult,
                                                                          Dictionary<Referent, MDXLevelConstraint> rightResult)
        {
            Dictionary<Referent, MDXLevelConstraint> retVal = new Dictionary<Referent, MDXLevelConstraint>();
            retVal.AddRange(leftResult);
            foreach(Referent referent in rightResult.Keys)
            {
                MDXLevelConstraint leftConstraint;
                // A referent only on the right leaves leftConstraint null, which selects the plain
                // copy branch.
                retVal.TryGetValue(referent, out leftConstraint);
                MDXLevelConstraint rightConstraint = rightResult[referent];
                if(leftConstraint != null)
                    retVal[referent] = MDXLevelConstraint.Unify(leftConstraint, rightConstraint);
                else
                    retVal[referent] = rightConstraint;
            }
            return retVal;
        }

        /// <summary>
        /// Wraps every id level of the predicate's mapping into one constraint for the referent.
        /// </summary>
        private MDXLevelConstraint IdLevelsToConstraint(IUnaryPredicate unaryPredicate, Referent referent)
        {
            var idLevels = IdLevels(unaryPredicate);

            return new MDXLevelConstraint(idLevels, referent);
        }

        private IEnumerable<MDXLevelDesc> IdLevels(IUnaryPredicate unaryPredicate)
        {
            UnaryPredicateMDXMapping unaryPredicateMapping = m_mdxMapping.GetUnaryPredicateMapping(unaryPredicate);
            return unaryPredicateMapping.IdLevels;
        }
        
        private MDXMapping m_mdxMapping;
        /// <summary>
        /// Maps each referent to the unary predicate collected for it; filled once by the
        /// constructor and only read afterwards.
        /// </summary>
        private Dictionary<Referent, IUnaryPredicate> m_unaryPredicates;
    }
}

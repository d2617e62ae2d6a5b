/*
 * Finds the referents whose Count is bounded from below in a comparison. A LessThan whose modifier
 * term is a Count function yields that function's referent, and so does a MoreThanOrEqualTo whose
 * head term is a Count function; predicates and all other comparisons yield none.
 */
using Jalrelix.Logic;
using Jalrelix.Utility;

namespace Jalrelix.LogicProcessing
{
    public class ConstrainedByMoreThanReferentCollector : GeneratingReferentsCollector
    {
        /// <summary>
        /// One shared empty result goes to every caller of the predicate visits and of the default
        /// case, so callers must not add to it.
        /// </summary>
        private Set<Referent> m_emptySet = new Set<Referent>();

        public ConstrainedByMoreThanReferentCollector()
        {
        }

        public override Set<Referent> Visit(BinaryPredicate binaryPredicate)
        {
            return m_emptySet;
        }

        public override Set<Referent> Visit(UnaryPredicateFormula unaryPredicateFormula)
        {
            return m_emptySet;
        }

        public override Set<Referent> Visit(ComparisonFormula comparisonFormula)
        {
            // A fresh set is used here because the returned set may get a referent.
            var set = new Set<Referent>();
            switch (comparisonFormula.Opeartor)
            {
                case ComparisonOperatorEnum.LessThan:
                {
                    var referentFunction = comparisonFormula.ModifierTerm as ReferentFunctionTerm;
                    // Example: a LessThan whose modifier term is Count(r) returns {r}. If the
                    // modifier is a plain term or a function with another name, the fresh set
                    // comes back empty.
                    if (referentFunction != null && referentFunction.ReferentFunctionName == "Count")
                        set.Add(referentFunction.Referent);
                }
                    return set;
                case ComparisonOperatorEnum.MoreThanOrEqualTo:
                {
                    var referentFunction = comparisonFormula.HeadTerm as ReferentFunctionTerm;
                    if (referentFunction != null && referentFunction.ReferentFunctionName == "Count")
                        set.Add(referentFunction.Referent);
                }
                    return set;
                default:
                    return m_emptySet;
            }
        }
    }
}

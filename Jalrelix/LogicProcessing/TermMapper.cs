/*
 * Rebuilds terms bottom-up. TermMapper copies value function terms with each argument mapped
 * through Visit, and returns constants and referent function terms as they are, so a subclass
 * overrides only the cases it changes. TermReferentSubstitutor overrides the referent function
 * case to swap in a replacement referent from its map.
 */
using System.Collections.Generic;
using Jalrelix.Logic;
using Jalrelix.Utility;

namespace Jalrelix.LogicProcessing
{
    public class TermMapper : TermVisitor<Term>
    {
        public TermMapper()
            : base()
        {
        }

        public Term Map(Term term)
        {
            return Visit(term);
        }

        public override Term Visit(ConstantTerm constantTerm)
        {
            return constantTerm;
        }

        /// <summary>
        /// A new term is built even when no argument changes. Recursion goes through Visit, so
        /// subclass overrides also reach nested arguments.
        /// </summary>
        public override Term Visit(ValueFunctionTerm valueFunctionTerm)
        {
            List<Term> args = new List<Term>();
            foreach(var argTerm in valueFunctionTerm.Args)
            {
                args.Add(Visit(argTerm));
            }
            return new ValueFunctionTerm(valueFunctionTerm.Function, args);
        }

        public override Term Visit(ReferentFunctionTerm referentFunctionTerm)
        {
            return referentFunctionTerm;
        }
    }

    public class TermReferentSubstitutor : TermMapper
    {
        private readonly Dictionary<Referent, Referent> m_oldReferentToNewReferent = new Dictionary<Referent, Referent>();

        public TermReferentSubstitutor(Referent oldReferent, Referent newReferent)
            : this(DictionaryMethods.CreateDictionary(oldReferent, newReferent))
        {
        }

        /// <summary>
        /// Entries are added to a dictionary the substitutor owns, rather than holding on to the
        /// caller's instance.
        /// </summary>
        public TermReferentSubstitutor(IDictionary<Referent, Referent> oldReferentToNewReferent)
            : base()
        {
            m_oldReferentToNewReferent.AddRange(oldReferentToNewReferent);
        }

        public override Term Visit(ReferentFunctionTerm referentFunctionTerm)
        {
            Referent newReferent;
            // An unmapped referent leaves newReferent null, and the term comes back unchanged. A
            // mapped one yields a new term with the same function name and the new referent.
            m_oldReferentToNewReferent.TryGetValue(referentFunctionTerm.Referent, out newReferent);
            if (newReferent != null)
            {
                return new ReferentFunctionTerm(newReferent, referentFunctionTerm.ReferentFunctionName);
            }
            return referentFunctionTerm;
        }
    }
}

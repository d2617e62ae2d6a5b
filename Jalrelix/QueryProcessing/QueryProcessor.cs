/*
 * Distributes quantifier applications over a query's referent tree, and holds the parts of
 * formulas whose referents are not yet resolved. QuantPercolator starts at the top question
 * referent and works down through modifiers. Each quantifier climbs toward the top while the
 * percolation rule allows. At each quantified head it records the applications that stop there,
 * ordered by quantifier strength. All of this work happens in the constructor, so callers only
 * read the results afterwards through QuantApplications. UnresolvedFormula nests formulas together
 * with their referent restrictions and descriptions, and ReferentRestriction pairs a referent with
 * a quantified referent and a reference-set referent, each with its own formula.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalrelix.Utility;
using Jalrelix.Aggregators;
using Jalrelix.Logic;
using Jalrelix.Reports;
using Jalrelix.Syntax;
using Jalrelix.Reasoning;
using Jalrelix.QuestionSemantics;
using Jalrelix.LogicProcessing;
using Jalrelix.DomainModelling;

namespace Jalrelix.QueryProcessing
{
    internal class QuantPercolator {
        private QueryInfo m_queryInfo;
        /// <summary>
        /// Applications that percolated past the top question referent, sorted by strength; filled
        /// once, during construction.
        /// </summary>
        private List<QuantApplication> m_freeQuantApplications;
        private List<Referent> m_freeReferents = new List<Referent>();
        /// <summary>
        /// Applications that stopped at each quantified head; a head without a quantifier gets no
        /// entry.
        /// </summary>
        private Dictionary<Referent, List<QuantApplication>> m_quantApplications = new Dictionary<Referent, List<QuantApplication>>();

        public QuantPercolator(QueryInfo queryInfo, IEnumerable<Referent> freeReferents) {
            m_queryInfo = queryInfo;
            if (freeReferents != null) { m_freeReferents.AddRange(freeReferents); }
            // Must run after the free referents are copied in, because CanPercolate reads
            // m_freeReferents while the tree is walked.
            BuildQuantApplications();
        }

        public IEnumerable<Referent> FreeReferents { get { return m_freeReferents; } }

        /// <summary>
        /// Returns the stored list itself rather than a copy, or a fresh empty list for a referent
        /// with no entry, so the result is never null.
        /// </summary>
        public IList<QuantApplication> QuantApplications(Referent referent) {
            List<QuantApplication> quantApplications;
            m_quantApplications.TryGetValue(referent, out quantApplications);
            return quantApplications == null ? new List<QuantApplication>() : quantApplications;
        }

        #region Private methods

        private void BuildQuantApplications() {
            Referent headReferent = m_queryInfo.TopQuestionReferent;
            m_freeQuantApplications = BuildQuantApplications(headReferent);
            SortQuantApplications(m_freeQuantApplications);
        }

        /// <summary>
        /// Works post-order: modifiers are processed first and the applications they pass up are
        /// pooled. With no quantifier on head, the whole pool goes upward unchanged. Otherwise the
        /// head's own application joins the pool, and each member either continues upward or stays
        /// at head. Example: head h has quantifier q, and one application a comes up from a
        /// modifier; if h is neither a relative clause head nor a limit referent, both a and h's
        /// own application are returned, and h is stored with an empty list.
        /// </summary>
        private List<QuantApplication> BuildQuantApplications(Referent head) {
            List<QuantApplication> modifierQuantApplications = new List<QuantApplication>();
            foreach (Referent modifierReferent in m_queryInfo.Modifiers(head)) {
                List<QuantApplication> modifierQuantApplications1 = BuildQuantApplications(modifierReferent);
                modifierQuantApplications.AddRange(modifierQuantApplications1);
            }
            Aggregators.Quantifier quantifier = m_queryInfo.Quantifier(head);
            if (quantifier == null) { return modifierQuantApplications; }
            QuantApplication headQuantApplication = new QuantApplication(quantifier, head, null);
            modifierQuantApplications.Add(headQuantApplication);
            List<QuantApplication> freeQuantApplications = new List<QuantApplication>();
            List<QuantApplication> percolateQuantApplications = new List<QuantApplication>();
            foreach (QuantApplication quantApplication in modifierQuantApplications) {
                    if (CanPercolate(headQuantApplication, quantApplication)) {
                        percolateQuantApplications.Add(quantApplication);
                    } else { freeQuantApplications.Add(quantApplication); }
            }
            SortQuantApplications(freeQuantApplications);
            m_quantApplications[head] = freeQuantApplications;
            return percolateQuantApplications;
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so every application percolates past an ordinary head.
        /// A relative clause head, or a referent in LimitToQuantifierReferents, holds back all
        /// applications except those whose referent is one of the free referents.
        /// </summary>
        private bool CanPercolate(QuantApplication headQuantApplication, QuantApplication quantApplication) {
            return !m_queryInfo.IsRelativeClauseHead(headQuantApplication.QuantReferent) && !CollectionMethods.Contains(m_queryInfo.LimitToQuantifierReferents, headQuantApplication.QuantReferent) ||
                m_freeReferents.Contains(quantApplication.QuantReferent);
        }

        /// <summary>
        /// Sorts in ascending Strength order; List.Sort is unstable, so applications of equal
        /// strength may come out in any order.
        /// </summary>
        private void SortQuantApplications(List<QuantApplication> quantApplications) {
            quantApplications.Sort(new QuantComparer(m_queryInfo));
        }

        private class QuantComparer : IComparer<QuantApplication> {
            private QueryInfo m_queryInfo;

            public QuantComparer(QueryInfo queryInfo) { m_queryInfo = queryInfo; }

            public int Compare(QuantApplication xQuantApplication, QuantApplication yQuantApplication) {
                Aggregators.Quantifier xQuantifier = xQuantApplication.Quantifier;
                Aggregators.Quantifier yQuantifier = yQuantApplication.Quantifier;
                return xQuantifier.Strength.CompareTo(yQuantifier.Strength);
            }
        }

        #endregion

        #region PRINT methods

        /// <summary>
        /// Writes one line per head with a stored entry, including heads whose list is empty; the
        /// order follows the dictionary's enumeration.
        /// </summary>
        public override string ToString() {
            string s = "";
            foreach (Referent referent in m_quantApplications.Keys) {
                s += referent + " -> " + CollectionMethods.ToString(m_quantApplications[referent]);
                s += "\n";
            }
            return s;
        }

        #endregion
    }

    public class UnresolvedFormula {
        private Formula m_formula;
        private List<ReferentRestriction> m_referentRestrictions = new List<ReferentRestriction>();
        private Set<ReferentDesc> m_referentDescs = new Set<ReferentDesc>();
        private List<UnresolvedFormula> m_subformulas = new List<UnresolvedFormula>();

        /// <summary>
        /// The restriction and subformula lists are filled by enumerating the passed sequences now,
        /// so later changes to those sequences do not reach this object.
        /// </summary>
        public UnresolvedFormula(IEnumerable<ReferentRestriction> referentRestrictions, IEnumerable<ReferentDesc> referentDescs, Formula formula, IEnumerable<UnresolvedFormula> subformulas) {
            m_referentRestrictions.AddRange(referentRestrictions);
            m_referentDescs.AddRange(referentDescs);
            m_formula = formula;
            m_subformulas.AddRange(subformulas);
        }

        /// <summary>
        /// The cast binds the call to the enumerable overload instead of this params one; with no
        /// extra arguments subformulas is an empty array, which gives a formula with no children.
        /// </summary>
        public UnresolvedFormula(IEnumerable<ReferentRestriction> referentRestrictions, IEnumerable<ReferentDesc> referentDescs, Formula formula, params UnresolvedFormula[] subformulas)
            : this(referentRestrictions, referentDescs, formula, (IEnumerable<UnresolvedFormula>)subformulas) {
        }

        public IEnumerable<ReferentRestriction> ReferentRestrictions { get { return m_referentRestrictions; } }
        public IEnumerable<ReferentDesc> ReferentDescs { get { return m_referentDescs; } }
        public Formula Formula { get { return m_formula; } }
        public IEnumerable<UnresolvedFormula> Subformulas { get { return m_subformulas; } }

        public override string ToString() {
            return m_formula + "\nREF RESTRICTIONS:\n" + m_referentRestrictions.ToString("\n") + "\nREF DESCS: " + m_referentDescs.ToString(";");
        }
    }

    /// <summary>
    /// Every field is set only by the constructor and exposed read-only, so an instance does not
    /// change after it is built.
    /// </summary>
    public class ReferentRestriction {
        private Referent m_referent;
        private Referent m_quantifiedReferent;
        private Formula m_quantifiedFormula;
        private Referent m_referenceSetReferent;
        private Formula m_referenceSetFormula;

        public ReferentRestriction(Referent referent, Referent quantifiedReferent, Formula quantifiedFormula, Referent referenceSetReferent, Formula referenceSetFormula) {
            m_referent = referent;
            m_quantifiedReferent = quantifiedReferent;
            m_quantifiedFormula = quantifiedFormula;
            m_referenceSetReferent = referenceSetReferent;
            m_referenceSetFormula = referenceSetFormula;
        }

        public Referent Referent { get { return m_referent; } }
        public Referent QuantifiedReferent { get { return m_quantifiedReferent; } }
        public Formula QuantifiedFormula { get { return m_quantifiedFormula; } }
        public Referent ReferenceSetReferent { get { return m_referenceSetReferent; } }
        public Formula ReferenceSetFormula { get { return m_referenceSetFormula; } }

        public override string ToString() {
            // The whole labelled text goes through IndentNewLines, so the lines after the first
            // are shifted relative to the referent line.
            return (m_referent + "\nQUANTIFIED:" + m_quantifiedReferent + " / " + m_quantifiedFormula +
                "\nREFERENCESET:" + m_referenceSetReferent + " / " + m_referenceSetFormula).IndentNewLines();
        }
    }
}

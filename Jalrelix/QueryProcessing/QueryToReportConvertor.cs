/*
 * Turns the analysed query held in a QueryInfo into a Report by recursively building one logical
 * formula, starting at the top question referent. ProcessReferent sends each referent to a handler
 * for the top referent, an entity or an aggregator, and ProcessQuant handles quantified modifiers.
 * ProcessQuant packs each quantifier's quantified side and reference-set side into a
 * ReferentRestriction, and ApplyQuant later turns that restriction into a count comparison.
 * Restrictions and referent descriptions travel upward inside UnresolvedFormula values, and
 * restrictions still unapplied at the top are joined at the root in the constructor. The only
 * shared state is the QueryInfo and the finished Report, both set in the constructor, which does
 * all the work before Report is read.
 */
using Jalrelix.Logic;
using Jalrelix.Utility;
using Jalrelix.DomainModelling;
using Jalrelix.Reports;
using Jalrelix.Aggregators;
using Jalrelix.QuestionSemantics;
using System.Collections.Generic;

namespace Jalrelix.QueryProcessing
{
    /// <summary>
    /// Class for converting a query into a report.
    /// </summary>
    ///
    public class QueryToReportConvertor
    {

        /// <summary>
        /// Query analysis consulted by every helper for entities, modifiers, quantifiers, relations
        /// and group-by or limit-to referents; assigned first in the constructor because all
        /// processing reads it.
        /// </summary>
        private QueryInfo m_queryInfo;
        private Report m_report;                 // result of conversion

        /// <summary>
        /// All conversion happens here, so Report is complete once construction returns, and
        /// processing errors such as the ArgumentException from ProcessReferent surface from the
        /// constructor.
        /// </summary>
        public QueryToReportConvertor(QueryInfo queryInfo)
        {
            m_queryInfo = queryInfo;
            Referent topReferent = m_queryInfo.TopQuestionReferent;
            IEnumerable<Referent> groupByQuantifierReferents =
                    m_queryInfo.GroupByQuantifierReferents;
            // Group-by quantifier referents go to the percolator as its second argument.
            // ProcessQuant checks this percolator's FreeReferents, and QuantApplications tells
            // which quantifiers apply at each referent.
            QuantPercolator topQuantPercolator = new QuantPercolator(m_queryInfo,
                                                                     groupByQuantifierReferents);
            // The recursion starts with no higher referents, an empty ignore set and no referent
            // to limit, because at the top nothing encloses the question yet.
            UnresolvedFormula unresolvedFormula = ProcessReferent(topReferent,
                                                         new Set<Referent>(),
                                                         topQuantPercolator,
                                                         new Set<Referent>(),
                                                         null);
            // put all the conditions for external referents 
            // at the root of the formula
            Formula subformula = null;
            // Restrictions still in the list after recursion were never consumed by ApplyQuant.
            // Their quantified formulas are joined in list order ahead of the main formula,
            // starting from a null accumulator, as joins do throughout this class.
            foreach (ReferentRestriction referentRestriction
                    in unresolvedFormula.ReferentRestrictions)
            {
                subformula = FormulaBuilder.CreateJoin(subformula,
                                                       referentRestriction.QuantifiedFormula);
            }
            // The main formula is joined after the outer conditions, so the root reads as external
            // conditions followed by the question body.
            Formula rootFormula = FormulaBuilder.CreateJoin(subformula, unresolvedFormula.Formula);
            // create mapping from referents to refrenced formulas for the report.
            Dictionary<Referent, Formula> formulas = new Dictionary<Referent, Formula>();
            // Each leftover restriction's quantified formula is keyed by its quantified referent.
            // If two restrictions share a quantified referent, the later one overwrites the
            // earlier.
            foreach (ReferentRestriction referentRestriction in unresolvedFormula.ReferentRestrictions)
            {
                formulas[referentRestriction.QuantifiedReferent] = referentRestriction.QuantifiedFormula;
            }
            // Limit-to entities and limit-to quantifiers are pooled into one set, so the
            // derivation check below tests both kinds at once.
            Set<Referent> limitToReferents = new Set<Referent>();
            limitToReferents.AddRange(m_queryInfo.LimitToEntityReferents);
            limitToReferents.AddRange(m_queryInfo.LimitToQuantifierReferents);
            List<ReferentDesc> referentDescs = new List<ReferentDesc>();
            foreach (ReferentDesc referentDesc in unresolvedFormula.ReferentDescs)
            {
                // A description whose referent derives from a limit-to referent is swapped for its
                // AsHidden copy, so it stays in the report in hidden form. Every other description
                // is kept unchanged and in the same order.
                if (referentDesc.Referent.IsDerivedFrom(limitToReferents))
                {
                    referentDescs.Add(referentDesc.AsHidden);
                }
                else
                {
                    referentDescs.Add(referentDesc);
                }
            }
            // ReferentsInDepthFirstOrder is a computed property, so the ordering is built here at
            // construction time.
            m_report = new Report(rootFormula,
                                  referentDescs,
                                  m_queryInfo.TopicReferents,
                                  m_queryInfo.GroupByEntityReferents,
                                  ReferentsInDepthFirstOrder,
                                  formulas);
        }

        /// <summary>
        /// Result of the constructor's conversion; it never changes after construction.
        /// </summary>
        public Report Report
        {
            get { return m_report; }
        }

        /// <summary>
        /// Referents ordered in depth first order.
        /// </summary>
        private IEnumerable<Referent> ReferentsInDepthFirstOrder
        {
            // Rebuilt on every access; nothing is cached.
            get
            {
                List<Referent> result = new List<Referent>();
                // This percolator gets null as its second argument, unlike the constructor's,
                // which gets the group-by quantifiers; the traversal below only reads its
                // QuantApplications.
                QuantPercolator quantPercolator = new QuantPercolator(m_queryInfo, null);
                // Group-by quantifiers and their related referents come first, so they precede
                // everything reached from the top question referent.
                foreach (Referent quantReferent in m_queryInfo.GroupByQuantifierReferents)
                {
                    AddReferentAndItsQuantifiedReferent(result, quantReferent);
                }
                CollectReferentsInDepthFirstOrder(m_queryInfo.TopQuestionReferent, quantPercolator, result);
                return result;
            }
        }

        /// <summary>
        /// Pre-order walk: the quantifiers applied at a referent, with their bound referents, are
        /// listed before the referent, and the referent before its modifiers, which are then
        /// visited recursively in Modifiers order.
        /// </summary>
        private void CollectReferentsInDepthFirstOrder(Referent referent,
                                                QuantPercolator quantPercolator,
                                                List<Referent> referents)
        {
            IList<QuantApplication> quantApplications = quantPercolator.QuantApplications(referent);
            // ProcessQuant applies quant applications in forward order, and each ApplyQuant wraps
            // the previous result, so the last one ends up outermost. Walking backwards lists the
            // outermost quantifier first.
            for (int i = quantApplications.Count - 1; i >= 0; i--)
            {
                QuantApplication quantApplication = quantApplications[i];
                Referent quantReferent = quantApplication.QuantReferent;
                AddReferentAndItsQuantifiedReferent(referents, quantReferent);
                foreach (Referent boundReferent in quantApplication.BoundReferents)
                {
                    AddReferentAndItsQuantifiedReferent(referents, boundReferent);
                }
            }
            // The referent itself is added after its quantifiers, and
            // AddReferentAndItsQuantifiedReferent ignores it if an earlier step already added it.
            AddReferentAndItsQuantifiedReferent(referents, referent);
            foreach (Referent modifierReferent in m_queryInfo.Modifiers(referent))
            {
                CollectReferentsInDepthFirstOrder(modifierReferent, quantPercolator, referents);
            }
        }

        /// <summary>
        /// Called with any referent, not only quantifiers. It adds the referent, then the referent
        /// its quantifier ranges over when one exists, then, for entities and aggregators only,
        /// that referent's quantifier, each with its derived forms.
        /// </summary>
        private void AddReferentAndItsQuantifiedReferent(List<Referent> referents,
                                                         Referent quantReferent)
        {
            AddReferentsCommonDerivations(referents, quantReferent);
            Referent quantifiedReferent = m_queryInfo.QuantifiedReferent(quantReferent);
            if (quantifiedReferent != null)
            {
                AddReferentsCommonDerivations(referents, quantifiedReferent);
            }
            // The quantifier back-link is followed only for entities and aggregators, the same two
            // kinds ProcessReferent accepts.
            if (m_queryInfo.IsEntity(quantReferent) || m_queryInfo.IsAggregator(quantReferent))
            {
                Referent quantifierReferent = m_queryInfo.QuantifierReferent(quantReferent);
                if (quantifierReferent != null)
                {
                    AddReferentsCommonDerivations(referents, quantifierReferent);
                }
            }

        }

        /// <summary>
        /// Appends six entries per new referent: the referent and its Singleton, FullSet, AnySet,
        /// Count and Number derivations. Duplicates are caught only by the base referent, so a
        /// referent seen before adds nothing; two distinct referents give twelve entries.
        /// </summary>
        private static void AddReferentsCommonDerivations(List<Referent> referents, Referent referent)
        {
            if (!referents.Contains(referent))
            {
                referents.Add(referent);
                referents.Add(new Referent(referent, ReferentDerivationEnum.Singleton));
                referents.Add(new Referent(referent, ReferentDerivationEnum.FullSet));
                referents.Add(new Referent(referent, ReferentDerivationEnum.AnySet));
                referents.Add(new Referent(referent, ReferentDerivationEnum.Count));
                referents.Add(new Referent(referent, ReferentDerivationEnum.Number));
            }
        }

        /// <summary>
        /// Handles a quantifier referent. It builds the formula for the referent it quantifies and
        /// for its reference set, packs both into a ReferentRestriction, and adds a connection to
        /// the quantified referent's head. It then applies every quant application attached to this
        /// quantifier.
        /// </summary>
        private UnresolvedFormula ProcessQuant(Referent referent,
                                       IEnumerable<Referent> higherReferents,
                                       QuantPercolator quantPercolator,
                                       IEnumerable<Referent> toIgnoreModifierReferents,
                                       Referent referentToLimit)
        {
            // This quantifier joins the chain of enclosing referents passed down to everything
            // beneath it.
            IEnumerable<Referent> referents
                    = CollectionMethods.Union(higherReferents, new Referent[] { referent });
            // The quantified referent is what gets recursed into; the quantifier itself produces
            // no predicate.
            Referent quantifiedReferent = m_queryInfo.QuantifiedReferent(referent);
            UnresolvedFormula unresolvedFormula = ProcessReferent(quantifiedReferent,
                                       referents,
                                       quantPercolator,
                                       toIgnoreModifierReferents,
                                       referentToLimit);
            Referent referenceSetReferent = m_queryInfo.ReferenceSet(referent);
            UnresolvedFormula referenceSetUnresolvedFormula;
            // With no explicit reference set, or when this quantifier is among the percolator's
            // free referents, the quantified side doubles as the reference set. Its unresolved
            // formula is then reused instead of being processed a second time.
            if (referenceSetReferent == null
                    || CollectionMethods.Contains(quantPercolator.FreeReferents, referent))
            {
                referenceSetReferent = quantifiedReferent;
                referenceSetUnresolvedFormula = unresolvedFormula;
            }
            else
            {
                referenceSetUnresolvedFormula =
                    ProcessReferent(referenceSetReferent,
                                       referents,
                                       quantPercolator,
                                       toIgnoreModifierReferents,
                                       referentToLimit);
            }

            // The restriction keeps the bare quantified formula without the head connection; the
            // connection goes only into the scope formula built below.
            ReferentRestriction referentRestriction =
                    new ReferentRestriction(referent,
                                            quantifiedReferent,
                                            unresolvedFormula.Formula,
                                            referenceSetReferent,
                                            referenceSetUnresolvedFormula.Formula);
            Formula summarySubformula;
            // A group-by entity gets no straight connection to its head; other entities reach
            // group-by entities through GroupByConnections in the entity handler.
            if (CollectionMethods.Contains(m_queryInfo.GroupByEntityReferents, quantifiedReferent))
            {
                summarySubformula = null;
            }
            else
            {
                summarySubformula = StraightConnection(quantifiedReferent);
            }
            // The scope is the quantified side plus its link to the head; a null connection leaves
            // just the quantified formula.
            Formula scopeFormula = FormulaBuilder.CreateJoin(unresolvedFormula.Formula, summarySubformula);
            // Restrictions are ordered quantified side first, then reference-set ones whose
            // referent is not already listed, then this quantifier's own restriction last.
            List<ReferentRestriction> referentRestrictions = new List<ReferentRestriction>();
            referentRestrictions.AddRange(unresolvedFormula.ReferentRestrictions);
            foreach (ReferentRestriction referentRestriction2 in referenceSetUnresolvedFormula.ReferentRestrictions)
            {
                if (FindReferentRestriction(referentRestrictions, referentRestriction2.Referent) == null)
                {
                    referentRestrictions.Add(referentRestriction2);
                }
            }
            // This restriction is added last. FindReferentRestriction returns the last match, so
            // ApplyQuant finds this one if an inner restriction has the same referent.
            referentRestrictions.Add(referentRestriction);
            Set<ReferentDesc> referentDescs
                    = CollectionMethods.Union(referenceSetUnresolvedFormula.ReferentDescs, unresolvedFormula.ReferentDescs);
            // Both inner unresolved formulas become subformulas of the result, so the quantified
            // and reference-set parts stay reachable after quantification.
            UnresolvedFormula result
                    = new UnresolvedFormula(referentRestrictions, referentDescs, scopeFormula, unresolvedFormula, referenceSetUnresolvedFormula);

            // Each application finds and removes one restriction and wraps the current result, so
            // later applications enclose earlier ones.
            foreach (QuantApplication quantApplication in quantPercolator.QuantApplications(referent))
            {
                Referent quantApplicationReferent = quantApplication.QuantReferent;
                result = ApplyQuant(result, quantApplicationReferent);
            }
            return result;
        }

        /// <param name="quantPercolator">quant applications for each referent and free referents</param>
        private UnresolvedFormula ProcessReferent(Referent referent,
                                                  IEnumerable<Referent> higherReferents,
                                                  QuantPercolator quantPercolator,
                                                  IEnumerable<Referent> toIgnoreModifierReferents,
                                                  Referent referentToLimit)
        {
            // Both lookups run before dispatch. A referent with an entity is handled as an entity
            // even if it also has an aggregator.
            Entity entity = m_queryInfo.Entity(referent);
            Aggregator aggregator = m_queryInfo.Aggregator(referent);
            // The top referent check comes first, so the top question is always handled by
            // RestrictionFromTopReferent whatever its entity or aggregator.
            if (referent.Equals(m_queryInfo.TopQuestionReferent))
            {
                return RestrictionFromTopReferent(referent, higherReferents, quantPercolator, toIgnoreModifierReferents, referentToLimit);
            }
            else if (entity != null)
            {
                return RestrictionFromEntityReferent(referent,
                                      higherReferents,
                                      quantPercolator,
                                      toIgnoreModifierReferents,
                                      referentToLimit,
                                      entity);
            }
            else if (aggregator != null)
            {
                return RestrictionFromAggregatorReferent(referent,
                                      higherReferents,
                                      quantPercolator,
                                      toIgnoreModifierReferents,
                                      referentToLimit,
                                      aggregator);
            }
            else
            {
                // Any referent that is neither the top nor an entity nor an aggregator aborts the
                // whole conversion.
                throw new System.ArgumentException("Cannot process a referent that is neither an entity nor an aggregator", "referent");
            }
        }

        /// <summary>
        /// Builds the top formula from TrueFormula by joining every topic referent's formula and
        /// then every group-by modifier's quantified formula. Restrictions are merged without
        /// duplicates by referent, the first one winning, and only the group-by modifier results
        /// are kept as subformulas.
        /// </summary>
        private UnresolvedFormula RestrictionFromTopReferent(Referent referent,
                                                             IEnumerable<Referent> higherReferents,
                                                             QuantPercolator quantPercolator,
                                                             IEnumerable<Referent> toIgnoreModifierReferents,
                                                             Referent referentToLimit)
        {
            IEnumerable<Referent> referents = CollectionMethods.Union(higherReferents, new Referent[] { referent });
            Formula formula = TrueFormula.GetInstance();
            List<ReferentRestriction> referentRestrictions = new List<ReferentRestriction>();
            Set<ReferentDesc> referentDescs = new Set<ReferentDesc>();
            foreach (Referent topicReferent in m_queryInfo.TopicReferents)
            {
                // Topics in the ignore set are skipped. The aggregator handler passes the head's
                // modifiers here when it needs the head without them.
                if (!CollectionMethods.Contains(toIgnoreModifierReferents, topicReferent))
                {
                    UnresolvedFormula unresolvedFormula = ProcessReferent(topicReferent,
                                    referents,
                                    quantPercolator,
                                    toIgnoreModifierReferents,
                                    referentToLimit);
                    formula = FormulaBuilder.CreateJoin(formula, unresolvedFormula.Formula);
                    foreach (ReferentRestriction newReferentRestriction in unresolvedFormula.ReferentRestrictions)
                    {
                        if (FindReferentRestriction(referentRestrictions, newReferentRestriction.Referent) == null)
                        {
                            referentRestrictions.Add(newReferentRestriction);
                        }
                    }
                    referentDescs.AddRange(unresolvedFormula.ReferentDescs);
                }
            }
            List<UnresolvedFormula> subformulas = new List<UnresolvedFormula>();
            // Group-by modifiers are handled after the topics, so their formulas join onto a
            // formula that already holds every topic part.
            foreach (Referent groupByModifier in m_queryInfo.GroupByModifiers(referent))
            {
                if (!CollectionMethods.Contains(toIgnoreModifierReferents, groupByModifier))
                {
                    CollectionMethods.Subtract(m_queryInfo.GroupByEntityReferents,
                                               new FreeReferentsCollector().Collect(formula));
                    // Group-by modifiers are quantifiers, so they go through ProcessQuant rather
                    // than ProcessReferent.
                    UnresolvedFormula unresolvedFormula = ProcessQuant(groupByModifier, referents,
                                                                      quantPercolator,
                                                                      toIgnoreModifierReferents,
                                                                      referentToLimit);
                    // Only group-by modifier results are collected as subformulas; topic results
                    // are merged into the formula alone.
                    subformulas.Add(unresolvedFormula);
                    formula = FormulaBuilder.CreateJoin(formula, unresolvedFormula.Formula);
                    Referent modifierQuantifiedReferent = m_queryInfo.QuantifiedReferent(groupByModifier);
                    foreach (ReferentRestriction newReferentRestriction in unresolvedFormula.ReferentRestrictions)
                    {
                        if (FindReferentRestriction(referentRestrictions, newReferentRestriction.Referent) == null)
                        {
                            referentRestrictions.Add(newReferentRestriction);
                        }
                    }
                    referentDescs.AddRange(unresolvedFormula.ReferentDescs);
                }
            }
            return new UnresolvedFormula(referentRestrictions, referentDescs, formula, subformulas);
        }

        /// <summary>
        /// Builds an entity's formula in layers: the unary entity predicate; filter then selection
        /// constraints; quantified non-group-by modifiers; limit-to quantifiers; links to group-by
        /// entities; and, under a limit, a link to the limited referent. It returns the formula
        /// with a description of the entity column.
        /// </summary>
        private UnresolvedFormula RestrictionFromEntityReferent(Referent referent,
                                     IEnumerable<Referent> higherReferents,
                                     QuantPercolator quantPercolator,
                                     IEnumerable<Referent> toIgnoreModifierReferents,
                                     Referent referentToLimit,
                                     Entity entity)
        {
            IEnumerable<Referent> referents = CollectionMethods.Union(higherReferents, new Referent[] { referent });
            // The base predicate states that the referent is an instance of the entity; every
            // later step wraps or joins onto it.
            Formula formula = new UnaryPredicateFormula(entity, referent);
            List<ColumnKindEnum> columnKinds = new List<ColumnKindEnum>();
            Formula filterFormula = m_queryInfo.Filter(referent);
            if (filterFormula != null)
            {
                // The filter constraint wraps the bare predicate first, so a selection constraint
                // ends up outermost.
                formula = new ConstraintFormula(filterFormula, null, formula);
            }
            Formula selectionFormula = m_queryInfo.SelectionFormula(referent);
            if (selectionFormula != null)
            {
                formula =
                     new ConstraintFormula(selectionFormula, null, formula);
                // Only a selection marks the column kind; a filter changes the formula but not how
                // the column is described.
                columnKinds.Add(ColumnKindEnum.Selection);
            }
            List<ReferentRestriction> referentRestrictions = new List<ReferentRestriction>();
            Set<ReferentDesc> referentDescs = new Set<ReferentDesc>();
            foreach (Referent nonGroupByModifier in m_queryInfo.NonGroupByModifiers(referent))
            {
                if (!CollectionMethods.Contains(toIgnoreModifierReferents, nonGroupByModifier))
                {
                    // Each modifier goes through ProcessQuant with this entity added to the
                    // enclosing referents; its restrictions are merged, first by referent winning.
                    UnresolvedFormula unresolvedFormula = ProcessQuant(nonGroupByModifier, referents,
                                                                      quantPercolator,
                                                                      toIgnoreModifierReferents,
                                                                      referentToLimit);
                    formula = FormulaBuilder.CreateJoin(formula, unresolvedFormula.Formula);
                    foreach (ReferentRestriction newReferentRestriction in unresolvedFormula.ReferentRestrictions)
                    {
                        if (FindReferentRestriction(referentRestrictions, newReferentRestriction.Referent) == null)
                        {
                            referentRestrictions.Add(newReferentRestriction);
                        }
                    }
                    referentDescs.AddRange(unresolvedFormula.ReferentDescs);
                }
            }
            // add restrictions based on LimitTo
            foreach (Referent limitReferent in ApplicableLimitToQuantReferents(referent, toIgnoreModifierReferents))
            {
                if (!CollectionMethods.Contains(toIgnoreModifierReferents, limitReferent))
                {
                    // This entity is passed as referentToLimit, which lets the limited entity
                    // handler below add a group-by link back to it.
                    UnresolvedFormula unresolvedFormula = ProcessQuant(limitReferent, referents,
                                                                      quantPercolator,
                                                                      toIgnoreModifierReferents,
                                                                      referent);
                    // The limit-to formula is joined only if this referent occurs free in it;
                    // otherwise the formula is dropped, though its descriptions are still kept.
                    if (new FreeReferentsCollector().Collect(unresolvedFormula.Formula).Contains(referent))
                    {
                        formula = FormulaBuilder.CreateJoin(formula, unresolvedFormula.Formula);
                    }
                    // Only descriptions for referents not yet described are taken from the
                    // limit-to result; its restrictions are not merged into this entity's
                    // restrictions.
                    foreach (ReferentDesc referentDesc in unresolvedFormula.ReferentDescs)
                    {
                        if (ReferentDesc.Find(referentDescs, referentDesc.Referent) == null)
                        {
                            referentDescs.Add(referentDesc);
                        }
                    }
                }
            }
            Formula groupByCondition;
            // A group-by entity gets no link to other group-by entities; all other entities are
            // linked to whichever group-by entities apply, possibly none.
            if (CollectionMethods.Contains(m_queryInfo.GroupByEntityReferents, referent))
            {
                groupByCondition = null;
            }
            else
            {
                IEnumerable<Referent> groupByReferents = ApplicableGroupByEntities(referent, toIgnoreModifierReferents);
                groupByCondition = GroupByConnections(referent, groupByReferents);
            }
            formula = FormulaBuilder.CreateJoin(formula, groupByCondition);
            Referent quantifier = m_queryInfo.QuantifierReferent(referent);
            // When this entity is reached through a limit-to quantifier, a group-by relation ties
            // the limited referent to it. GroupByConnection gives null when no such relation
            // exists, leaving the formula unchanged.
            if (referentToLimit != null
                    && CollectionMethods.Contains(m_queryInfo.LimitToQuantifierReferents, quantifier))
            {
                Formula limitCondition = GroupByConnection(referentToLimit, referent);
                formula = FormulaBuilder.CreateJoin(formula, limitCondition);
            }
            // The column title comes from the count column among the entity's referent functions;
            // columnDef is read without a null check.
            ColumnDef columnDef =
                ColumnDef.FindCount(Utility.CollectionMethods.Cast<ReferentFunction, ColumnDef>(entity.ReferentFunctions, null));
            Referent npHead = m_queryInfo.NPHeadReferent(referent);

            // This entity's own description is added to those gathered from its modifiers and
            // limit-to quantifiers, with Selection as its column kind when a selection applies.
            return new UnresolvedFormula(referentRestrictions,
                                         CollectionMethods.Union(referentDescs, new ReferentDesc[] { new ReferentDesc(referent, columnDef.Title, columnKinds, npHead) }),
                                         formula);
        }

        /// <summary>
        /// Picks the group-by entities an entity must be linked to. Under a relative-clause-head
        /// quantifier: those later in the sentence. A noun entity with no modifiers whose
        /// aggregator referent is a topic gets all of them; otherwise none. Example: entity at word
        /// 2, group-by entities at words 1 and 5, under a relative clause: only word 5.
        /// </summary>
        private IEnumerable<Referent> ApplicableGroupByEntities(Referent entityReferent,
                                                                IEnumerable<Referent> toIgnoreModifierReferents)
        {
            List<Referent> result = new List<Referent>();
            if (CollectionMethods.Contains(m_queryInfo.GroupByEntityReferents, entityReferent))
            {
                return result;
            }
            Referent quantifierReferent = m_queryInfo.QuantifierReferent(entityReferent);
            if (quantifierReferent != null && m_queryInfo.IsRelativeClauseHead(quantifierReferent))
            {
                foreach (Referent groupByEntityReferent in m_queryInfo.GroupByEntityReferents)
                {
                    // Word order decides: only group-by entities after this entity in the sentence
                    // are linked.
                    if (groupByEntityReferent.WordIndex > entityReferent.WordIndex)
                    {
                        result.Add(groupByEntityReferent);
                    }
                }
            }
            else if (m_queryInfo.IsNounEntityReferent(entityReferent))
            {
                if (!CollectionMethods.IsEmpty(m_queryInfo.Modifiers(entityReferent)))
                {
                    return result;
                }
                else if (!CollectionMethods.Contains(m_queryInfo.TopicReferents,
                                 m_queryInfo.AggregatorReferent(entityReferent)))
                {
                    return result;
                }
                else
                {
                    // The shared group-by list itself is returned, not a copy.
                    return m_queryInfo.GroupByEntityReferents;
                }
            }
            return result;
        }

        /// <summary>
        /// Mirrors ApplicableGroupByEntities for limit-to quantifiers, except the word-order branch
        /// is also taken when the entity is itself a group-by entity (it still needs a quantifier)
        /// rather than returning empty.
        /// </summary>
        private IEnumerable<Referent> ApplicableLimitToQuantReferents(Referent entityReferent,
                                                                IEnumerable<Referent> toIgnoreModifierReferents)
        {
            List<Referent> result = new List<Referent>();
            Referent quantifierReferent = m_queryInfo.QuantifierReferent(entityReferent);
            if (quantifierReferent != null && (m_queryInfo.IsRelativeClauseHead(quantifierReferent)
                                                  || CollectionMethods.Contains(m_queryInfo.GroupByEntityReferents, entityReferent)))
            {
                foreach (Referent limitReferent in m_queryInfo.LimitToQuantifierReferents)
                {
                    // Only limit-to quantifiers that come after this entity in the sentence are
                    // applied to it.
                    if (limitReferent.WordIndex > entityReferent.WordIndex)
                    {
                        result.Add(limitReferent);
                    }
                }
            }
            else if (m_queryInfo.IsNounEntityReferent(entityReferent))
            {
                if (!CollectionMethods.IsEmpty(m_queryInfo.Modifiers(entityReferent)))
                {
                    return result;
                }
                else if (!CollectionMethods.Contains(m_queryInfo.TopicReferents,
                                 m_queryInfo.AggregatorReferent(entityReferent)))
                {
                    return result;
                }
                else
                {
                    return m_queryInfo.LimitToQuantifierReferents;
                }
            }
            return result;
        }

        /// <summary>
        /// Builds an aggregator's formula from a head referent, the referents to aggregate, a
        /// formula describing them and a scope formula, then hands these to the aggregator.
        /// Restrictions it consumes are removed before the result goes upward.
        /// </summary>
        private UnresolvedFormula RestrictionFromAggregatorReferent(Referent referent,
                                     IEnumerable<Referent> higherReferents,
                                     QuantPercolator quantPercolator,
                                     IEnumerable<Referent> toIgnoreModifierReferents,
                                     Referent referentToLimit,
                                     Aggregator aggregator)
        {
            Referent aggregatedReferent = m_queryInfo.AggregatedReferent(referent);
            Referent quantifierReferent = m_queryInfo.QuantifierReferent(referent);
            Referent headReferent = null;
            List<Referent> referentsToAggregate = new List<Referent>();
            Formula aggregatedFormula = null;
            Set<Referent> newToIgnoreModifierReferents = new Set<Referent>();
            newToIgnoreModifierReferents.AddRange(toIgnoreModifierReferents);
            Set<ReferentDesc> modifierReferentDescs = new Set<ReferentDesc>();
            // With an explicit aggregated referent, that referent is the head, and the referents
            // to aggregate come from quantifiers on its modifiers. Otherwise the head is the head
            // of the aggregator's relative clause.
            if (aggregatedReferent != null)
            {
                headReferent = aggregatedReferent;
                foreach (Referent modifierReferent in m_queryInfo.Modifiers(headReferent))
                {
                    foreach (QuantApplication quantApplication in quantPercolator.QuantApplications(modifierReferent))
                    {
                        // Only quant applications whose surface form is exactly "a" add their
                        // quantified referent to the referents to aggregate.
                        if (quantApplication.QuantReferent.SurfaceForm == "a")
                        {
                            Referent referentToAggregate = quantApplication.QuantReferent;
                            Referent quantifiedQuantApplication = m_queryInfo.QuantifiedReferent(referentToAggregate);
                            referentsToAggregate.Add(quantifiedQuantApplication);
                        }
                    }
                }
            }
            else
            {
                // Without an aggregated referent, the aggregated referent is whatever the
                // aggregator's quantifier ranges over.
                aggregatedReferent = m_queryInfo.QuantifiedReferent(quantifierReferent);
                Referent relativeClauseHead = m_queryInfo.FindRelativeClauseHead(referent);
                headReferent = m_queryInfo.Head(relativeClauseHead);
                referentsToAggregate.Add(headReferent);
                // The first pass ignores all head modifiers and has no enclosing referents, so it
                // yields the bare head formula used as the aggregated formula.
                UnresolvedFormula unresolvedFormula =
                        ProcessReferent(headReferent, null, quantPercolator,
                                CollectionMethods.Union(toIgnoreModifierReferents,
                                                        m_queryInfo.Modifiers(headReferent)),
                                referentToLimit);
                aggregatedFormula = FormulaBuilder.CreateJoin(aggregatedFormula, unresolvedFormula.Formula);
                // The second pass still ignores the head's modifiers except the relative clause
                // head, so only the clause containing the aggregator is expanded in the scope.
                newToIgnoreModifierReferents.AddRange(m_queryInfo.Modifiers(headReferent));
                newToIgnoreModifierReferents.Remove(relativeClauseHead);
                modifierReferentDescs.AddRange(unresolvedFormula.ReferentDescs);
            }
            // Quantifiers of the referents to aggregate, other than the head itself, are treated
            // as free. Their quantified formulas are later moved into the aggregated formula.
            Set<Referent> freeReferents = new Set<Referent>();
            foreach (Referent referentToAggregate in referentsToAggregate)
            {
                Referent quantifierReferentToAggregate = m_queryInfo.QuantifierReferent(referentToAggregate);
                if ((quantifierReferentToAggregate != null) && (!referentToAggregate.Equals(headReferent)))
                {
                    freeReferents.Add(quantifierReferentToAggregate);
                }
            }
            // A new percolator is built from the current free referents plus these quantifiers,
            // the aggregator's quantifier and the head's quantifier. The lookups below expect
            // restrictions for these referents in the second pass's results.
            Set<Referent> referents = CollectionMethods.Union(quantPercolator.FreeReferents, freeReferents);
            if (quantifierReferent != null)
            {
                referents.Add(quantifierReferent);
            }
            if (m_queryInfo.QuantifierReferent(headReferent) != null)
            {
                referents.Add(m_queryInfo.QuantifierReferent(headReferent));
            }
            // The second pass restarts with no enclosing referents, using the extended percolator
            // and the reduced ignore set.
            UnresolvedFormula unresolvedFormula2 = ProcessReferent(headReferent, null,
                                  new QuantPercolator(m_queryInfo, referents),
                                  newToIgnoreModifierReferents,
                                  referentToLimit);
            Formula aggregatedScopeFormula = unresolvedFormula2.Formula;
            modifierReferentDescs.AddRange(unresolvedFormula2.ReferentDescs);
            // Each free quantifier's quantified formula is joined into the aggregated formula, so
            // the aggregated referents carry their own conditions into the aggregation.
            foreach (Referent freeReferent in freeReferents)
            {
                ReferentRestriction freeReferentRestriction = FindReferentRestriction(unresolvedFormula2.ReferentRestrictions, freeReferent);
                aggregatedFormula = FormulaBuilder.CreateJoin(aggregatedFormula, freeReferentRestriction.QuantifiedFormula);
            }
            // The aggregator's own quantifier is free as well; its quantified formula joins the
            // scope, so the aggregation counts over the same formula as the quantified side.
            ReferentRestriction quantifierRestriction = FindReferentRestriction(unresolvedFormula2.ReferentRestrictions, quantifierReferent);
            // With no quantifier, or no restriction for it, the scope stays just the second pass's
            // formula.
            if (quantifierRestriction != null)
            {
                aggregatedScopeFormula = FormulaBuilder.CreateJoin(aggregatedScopeFormula, quantifierRestriction.QuantifiedFormula);
            }
            // Query parameters are flattened to a title-to-current-value dictionary; a repeated
            // title keeps the last value, and a null collection gives an empty dictionary.
            IEnumerable<QueryParameter> queryParameters = m_queryInfo.QueryParameters(referent);
            Dictionary<string, object> queryParameters2 = new Dictionary<string, object>();
            if (queryParameters != null)
            {
                foreach (QueryParameter queryParameter in queryParameters)
                {
                    queryParameters2[queryParameter.Title] = queryParameter.CurrentValue;
                }
            }

            // The aggregator builds the final formula from the aggregated and scope formulas, the
            // parameters and the gathered descriptions.
            Formula resultFormula = aggregator.Aggregate(referent, aggregatedReferent,
                                 referentsToAggregate,
                                 aggregatedFormula,
                                 aggregatedScopeFormula,
                                 queryParameters2,
                                 m_queryInfo.NPHeadReferent(referent),
                                 modifierReferentDescs);
            List<ReferentRestriction> resultRestrictions = new List<ReferentRestriction>();
            foreach (ReferentRestriction referentRestriction in unresolvedFormula2.ReferentRestrictions)
            {
                // Restrictions for the aggregated referents and for the aggregator's own
                // quantifier are joined into the aggregation above. They are not passed upward.
                if (!referentsToAggregate.Contains(referentRestriction.QuantifiedReferent)
                    && !referentRestriction.Referent.Equals(quantifierReferent))
                {
                    resultRestrictions.Add(referentRestriction);
                }
            }
            ReferentDesc referentDesc = ReferentDesc.Find(modifierReferentDescs,
                                                          aggregatedReferent);
            // The second pass result stays attached as a subformula, and only restrictions not
            // consumed above go upward.
            return new UnresolvedFormula(resultRestrictions, modifierReferentDescs, resultFormula, unresolvedFormula2);
        }

        /// <summary>
        /// Creates a connection between entityReferent and its head and, if present, 
        /// the entity with the same head as entityReferent that is a group by entity.
        /// </summary>
        private Formula Connection(Referent referent,
                                  IEnumerable<Referent> groupByReferents)
        {
            // The straight head connection comes first, then one group-by link per group-by
            // referent; any null part is skipped by the join.
            Formula formula = StraightConnection(referent);
            formula = FormulaBuilder.CreateJoin(formula, GroupByConnections(referent, groupByReferents));
            return formula;
        }

        /// <summary>
        /// Joins one link per group-by referent, starting from null; a referent with no qualifying
        /// relation adds nothing, and an empty list gives null.
        /// </summary>
        private Formula GroupByConnections(Referent referent,
                                            IEnumerable<Referent> groupByReferents)
        {
            Formula result = null;
            foreach (Referent groupByReferent in groupByReferents)
            {
                Formula formula = GroupByConnection(referent, groupByReferent);
                result = FormulaBuilder.CreateJoin(result, formula);
            }
            return result;
        }

        private Formula GroupByConnection(Referent entityReferent,
                                            Referent groupByEntityReferent)
        {
            Entity entity = m_queryInfo.Entity(entityReferent);
            Entity groupByEntity = m_queryInfo.Entity(groupByEntityReferent);
            // Scans the relations where the entity is head. The first relation whose modifier
            // entity is the group-by entity and whose IsGroupByRelation property compares equal to
            // true yields the predicate.
            foreach (Relation relation in entity.AsHeadRealtions)
            {
                if (relation.ModifierEntity == groupByEntity)
                {
                    object boolValue = relation.FindProperty(RelationPropertyKeyEnum.IsGroupByRelation);
                    if (ObjectMethods.SafeEquals(boolValue, true))
                    {
                        return new BinaryPredicate(relation, entityReferent, groupByEntityReferent);
                    }
                }
            }
            // Null means no group-by relation links the two entities, and the callers' joins leave
            // their formulas unchanged.
            return null;
        }

        /// <summary>
        /// Climbs the head chain from the noun phrase head and returns a predicate for the first
        /// ancestor related to that head, binding the entity referent itself. Example: with heads
        /// H1 then H2, H1 is tried before H2. The result is null when the chain ends without a
        /// relation.
        /// </summary>
        private Formula StraightConnection(Referent entityReferent)
        {
            Referent npHeadReferent = m_queryInfo.NPHeadReferent(entityReferent);
            Referent headReferent = m_queryInfo.Head(npHeadReferent);
            while (headReferent != null)
            {
                Formula formula = Connection(headReferent, npHeadReferent, entityReferent);
                if (formula != null)
                {
                    return formula;
                }
                headReferent = m_queryInfo.Head(headReferent);
            }
            return null;
        }

        private Formula Connection(Referent headEntityReferent,
                                 Referent modifierQuantReferent,
                                 Referent modifierEntityReferent)
        {
            // Head-to-modifier is tried first; the predicate's argument order follows whichever
            // direction the relation was found in.
            Relation relation = m_queryInfo.Relation(headEntityReferent, modifierQuantReferent);
            if (relation != null)
            {
                // The relation is looked up through the noun phrase head, but the predicate binds
                // the modifier entity referent.
                return new BinaryPredicate(relation, headEntityReferent, modifierEntityReferent);
            }
            relation = m_queryInfo.Relation(modifierQuantReferent, headEntityReferent);
            if (relation != null)
            {
                return new BinaryPredicate(relation, modifierEntityReferent, headEntityReferent);
            }
            return null;
        }

        private UnresolvedFormula ApplyQuant(UnresolvedFormula unresolvedFormula, Referent quantApplicationReferent)
        {
            // The restriction is found by quantifier referent, the last match winning; the
            // overload below then does the wrapping.
            ReferentRestriction restriction = FindReferentRestriction(unresolvedFormula.ReferentRestrictions, quantApplicationReferent);
            UnresolvedFormula scopeFormula = ApplyQuant(unresolvedFormula, restriction);
            foreach (ReferentRestriction r in unresolvedFormula.ReferentRestrictions)
            {
                if (!r.Referent.Equals(quantApplicationReferent))
                {
                    new FreeReferentsCollector();
                }
            }

            // The applied restriction is removed, so neither an outer ApplyQuant nor the
            // constructor's root join uses it again; the formula, descriptions and subformulas
            // come from the wrapped result.
            return new UnresolvedFormula(CollectionMethods.Subtract(unresolvedFormula.ReferentRestrictions, new ReferentRestriction[] { restriction }),
                                         scopeFormula.ReferentDescs,
                                         scopeFormula.Formula,
                                         scopeFormula.Subformulas);
        }

        /// <summary>
        /// Linear scan that returns the last restriction whose referent equals the one given, or
        /// null if none matches.
        /// </summary>
        private static ReferentRestriction FindReferentRestriction(IEnumerable<ReferentRestriction> referentRestrictions,
                                                                   Referent referent)
        {
            ReferentRestriction result = null;
            foreach (ReferentRestriction referentRestriction in referentRestrictions)
            {
                if (referentRestriction.Referent.Equals(referent))
                {
                    result = referentRestriction;
                }
            }
            return result;
        }

        /// <summary>
        /// Turns a restriction into a count test. The reference set is counted into the
        /// quantifier's Count derivation and the quantified side within the scope into its Number
        /// derivation, and the quantifier's Condition compares the two. Example: 5 reference-set
        /// members of which 3 satisfy the scope give Condition(5, 3).
        /// </summary>
        private UnresolvedFormula ApplyQuant(UnresolvedFormula scopeFormula, ReferentRestriction referentRestriction)
        {
            Referent referent = referentRestriction.Referent;
            Set<ReferentDesc> referentDescs = new Set<ReferentDesc>();
            referentDescs.AddRange(scopeFormula.ReferentDescs);
            Referent referenceSetCountReferent = new Referent(referent, ReferentDerivationEnum.Count);
            Formula referenceSetFormula = referentRestriction.ReferenceSetFormula;
            Formula wrappedReferenceSetFormula
                  = Wrap(referenceSetFormula, referentRestriction.ReferenceSetReferent,
                        referenceSetCountReferent, referentDescs);
            Referent quantifiedCountReferent = new Referent(referent, ReferentDerivationEnum.Number);
            Formula quantifiedFormula = referentRestriction.QuantifiedFormula;
            // The quantified side is joined with the scope before counting, so only quantified
            // referents that also satisfy the scope are counted.
            Formula wrappedQuantifiedFormula =
                                Wrap(FormulaBuilder.CreateJoin(scopeFormula.Formula, quantifiedFormula),
                                referentRestriction.QuantifiedReferent, quantifiedCountReferent, referentDescs);
            Formula restrictionFormula = wrappedQuantifiedFormula;
            Quantifier quantifier = m_queryInfo.Quantifier(referent);
            // The reference-set count is part of the constrained formula only when the quantifier
            // asks for a separate restriction; otherwise only the quantified count formula is
            // constrained.
            if (quantifier.NeedsSeparateRestriction)
            {
                restrictionFormula = new JoinFormula(wrappedReferenceSetFormula, wrappedQuantifiedFormula);
            }
            // Both count referents are bound by the constraint, and the input scope stays attached
            // as the subformula.
            return new UnresolvedFormula(scopeFormula.ReferentRestrictions,
                                         referentDescs,
                                         new ConstraintFormula(quantifier.Condition(
                                         referenceSetCountReferent.DefaultCount,
                                         quantifiedCountReferent.DefaultCount), new Referent[] { referenceSetCountReferent, quantifiedCountReferent }, restrictionFormula),
                                         scopeFormula);
        }

        /// <summary>
        /// Adds a description for the aggregate referent, copying name and column kinds from the
        /// original referent's description. An aggregator referent is renamed to the aggregate
        /// referent inside the formula; any other referent is wrapped in a Sum AggregationFormula
        /// naming both.
        /// </summary>
        private Formula Wrap(Formula formula, Referent referent, Referent aggregateReferent,
                             Set<ReferentDesc> referentDescs)
        {
            // A description for the referent must already be in the set, because its NiceName and
            // ColumnKinds are read without a null check.
            ReferentDesc referentDesc = ReferentDesc.Find(referentDescs, referent);
            referentDescs.Add(new ReferentDesc(aggregateReferent, referentDesc.NiceName,
                                               referentDesc.ColumnKinds, m_queryInfo.NPHeadReferent(referent)));

            if (m_queryInfo.IsAggregator(referent))
            {
                return new LogicProcessing.ReferentSubstitutor(referent, aggregateReferent, null).Map(formula);
            }
            else
            {
                return new AggregationFormula(AggregationEnum.Sum, false,
                                  aggregateReferent, referent,
                                  null, 0, 0,
                                  formula);
            }
        }

    }
}

using System;
using System.Collections.Generic;
using Jalrelix.LogicProcessing;
using Jalrelix.Utility;
using Jalrelix.Logic;
using Jalrelix.Reports;

namespace Jalrelix.QueryViewing
{
    /// <summary>
    /// A ReportLevel is one level in the grouping hierarchy of a report.  
    /// </summary>
    public class ReportLevel : Hierarchical<ReportLevel>
    {
        /// <summary>
        /// Null at the root level; a child level holds the aggregate referent of the topic it came
        /// from.
        /// </summary>
        private readonly Referent m_aggregateReferent;
        private readonly IEnumerable<Referent> m_groupByReferents;
        private readonly Dictionary<Referent, Formula> m_groupBys;
        private readonly IEnumerable<Referent> m_topicReferents;
        private readonly Dictionary<Referent, AggregationFormula> m_topics;
        private readonly IEnumerable<ReferentDesc> m_referentDescs;

        public ReportLevel(Referent aggregateReferent, IEnumerable<Referent> groupByReferents, IDictionary<Referent, Formula> groupBys, IEnumerable<Referent> topicReferents, IDictionary<Referent, AggregationFormula> topics, IEnumerable<ReferentDesc> referentDescs, ReportLevel parent)
            : base(parent)
        {
            m_aggregateReferent = aggregateReferent;
            m_groupByReferents = groupByReferents.CreateList();
            m_groupBys = groupBys.CreateDictionary();
            m_topicReferents = topicReferents.CreateList();
            m_topics = topics.CreateDictionary();
            m_referentDescs = referentDescs.CreateList();
        }

        public Referent AggregateReferent
        {
            get { return m_aggregateReferent; }
        }

        /// <summary>
        /// Adds every group-by referent that is free in the group-by formulas, repeating until
        /// nothing new appears. The set only grows and is bounded by AllGroupByReferents, so the
        /// recursion ends.
        /// </summary>
        public IEnumerable<Referent> ClosedGroupByReferents(IEnumerable<Referent> groupByReferents)
        {
            Set<Referent> allRefs = groupByReferents.CreateSet();
            foreach (Referent groupByReferent in groupByReferents)
            {
                allRefs.AddRange(AllGroupByReferents.Intersect((new FreeReferentsCollector()).Collect(GroupByFormula(groupByReferent))));
            }

            if (allRefs.IsSubsetOf(groupByReferents))
            {
                return allRefs;
            }
            return ClosedGroupByReferents(allRefs);
        }

        public IEnumerable<Referent> GroupByReferents
        {
            get { return m_groupByReferents; }
        }

        public IEnumerable<Referent> AllGroupByReferents
        {
            get
            {
                // Parent referents come first, so the order runs from the outermost level inward.
                if (Parent == null) return m_groupByReferents;

                List<Referent> allRefs = new List<Referent>();
                allRefs.AddRange(Parent.AllGroupByReferents);
                allRefs.AddRange(m_groupByReferents);
                return allRefs;
            }
        }

        public IEnumerable<Referent> TopicReferents
        {
            get { return m_topicReferents; }
        }

        public IEnumerable<Referent> AllTopicReferents
        {
            get
            {
                if (Parent == null) return m_topicReferents;

                List<Referent> allRefs = new List<Referent>();
                allRefs.AddRange(Parent.AllTopicReferents);
                allRefs.AddRange(m_topicReferents);
                return allRefs;
            }
        }


        /// <summary>
        /// Builds this level's formula: the group-by generator left-joined to an aggregation for
        /// each topic not already bound. It also returns the referent descriptions, extended with
        /// any hidden group-by column.
        /// </summary>
        public Pair<IEnumerable<ReferentDesc>, Formula> Formula(IEnumerable<Referent> groupByReferents, IEnumerable<Referent> topicReferents)
        {
            IList<ReferentDesc> referentDescsToUpdate = m_referentDescs.CreateList();
            Formula formula = CreateGenerator(groupByReferents, referentDescsToUpdate);

            formula = new FormulaFlattener(new DependencyCollector(), null).Flatten(formula); // remove any vestiges of an aggregate formula in the group by

            IEnumerable<Referent> freeReferents = (new FreeReferentsCollector()).Collect(formula);

            Formula aggregation = null;
            foreach (Referent topicReferent in AllTopicReferents)
            {
                AggregationFormula topicFormula = TopicFormula(topicReferent);
                // Topics already produced by the group-by or free in the generator are skipped, so
                // they are not joined twice.
                if (!groupByReferents.Contains(topicFormula.Referent) && !freeReferents.Contains(topicReferent))
                {
                    Formula source = topicFormula.Source;
                    IEnumerable<Referent> sourceReferents = (new FreeReferentsCollector()).Collect(source);

                    // The restrictions that are needed to bind the source of an aggregation can involve referents we already 
                    // know require constraint from other joins.  We only need to add (some combination) of those restrictions
                    // to the aggregation formula.  We don't need to restrict to all the other restrictions the referent may
                    // appear in, since those restrictions may add new groupings (e.g. a count() query with a join to a contact
                    // person) or reduce the group based on the restriction since the person rows don't have a count 
                    // aggregate value themselves.
                    // The following approximation is effectively taking only the intersection of the "needed" aggregate joins.
                    IEnumerable<Referent> neededRestrictions = AllGroupByReferents.Intersect(sourceReferents).Subtract(groupByReferents);
                    Formula restrictions = RawGenerator(neededRestrictions);

                    // The join keys are the source referents not grouped here, less the aggregated
                    // referent itself.
                    IEnumerable<Referent> joinKeys = sourceReferents.Subtract(groupByReferents).Subtract(topicFormula.Referent);
                    AggregationFormula aggregationFormula = new AggregationFormula(topicFormula.Operator, true,
                        topicFormula.AggregateReferent, topicFormula.Referent, joinKeys,
                        topicFormula.MinRank, topicFormula.MaxRank,
                        FormulaBuilder.CreateJoin(restrictions, source));
                    aggregation = FormulaBuilder.CreateJoin(aggregation, aggregationFormula);
                }
            }
            // Left join so that group-by rows with no aggregate match are still kept.
            Formula leftJoin = FormulaBuilder.CreateLeftJoin(formula, aggregation);

            // The steps run in order, convert then optimize then uniqify, and end with a final
            // flatten; the uniqifier renames referents and reports each rename to the description
            // list.
            leftJoin = new ToExistentialAggregatesConvertor(true).Convert(leftJoin);
            leftJoin = new JoinFormulaOptimizer().Optimize(leftJoin);
            ReferentDescSubstitutionListener substitutionListener = new ReferentDescSubstitutionListener(referentDescsToUpdate);
            leftJoin = new ReferentUniqifier(substitutionListener).Uniqify(leftJoin);


            leftJoin = new FormulaFlattener(new DependencyCollector(), null).Flatten(leftJoin); // remove any vestiges of an aggregate formula in the group by
            return new Pair<IEnumerable<ReferentDesc>, Formula>(referentDescsToUpdate, leftJoin);
        }

        private Formula CreateGenerator(IEnumerable<Referent> groupByReferents, IList<ReferentDesc> referentDescsToUpdate)
        {
            // Take the closure of the group by referents to make sure all referents that will
            // be needed to evaluate the group by referents are included.
            IEnumerable<Referent> closedGroupByReferents =
                ClosedGroupByReferents(groupByReferents);

            Formula formula = RawGenerator(closedGroupByReferents);

            // Now if we added any referents to the group bys (due to closing) that aren't group by referents
            // we need to introduce them into the result using a dummy group by.
            IEnumerable<Referent> unneeded = closedGroupByReferents.Subtract(groupByReferents);
            // One closure-added referent becomes the hidden group-by key and the rest become its
            // join keys, so they appear in the result without being shown.
            Referent hiddenKey = unneeded.First(null);
            if (hiddenKey != null)
            {
                IEnumerable<Referent> theRest = unneeded.Subtract(hiddenKey);
                Referent reference =
                    new Referent(hiddenKey,
                                 "hidden group by");
                formula = new AggregationFormula(AggregationEnum.GroupBy, true,
                                                 reference, hiddenKey, theRest, -1, -1,
                                                 formula);
                // Assumes the hidden key has a description in the list; a missing one gives a null
                // dereference.
                ReferentDesc referentDesc = ReferentDesc.Find(referentDescsToUpdate, hiddenKey);
                referentDescsToUpdate.Add(new ReferentDesc(reference, referentDesc.NiceName,
                                                           new[] { ColumnKindEnum.HiddenField, ColumnKindEnum.UserCannotExpand },
                                                           reference));
            }

            formula = new AggregationOptimizer(new Referent[0]).Optimize(formula);
            return formula;
        }

        private Formula RawGenerator(IEnumerable<Referent> groupByReferents)
        {
            Formula formula = null;
            foreach (Referent groupBy in groupByReferents)
            {
                formula = FormulaBuilder.CreateJoin(formula, GroupByFormula(groupBy));
            }
            return formula;
        }

        /// <summary>
        /// Falls back to the parent chain; a referent unknown on every level reaches a null Parent
        /// at the root and throws.
        /// </summary>
        private Formula GroupByFormula(Referent groupByReferent)
        {
            if (m_groupBys.ContainsKey(groupByReferent))
            {
                return m_groupBys[groupByReferent];
            }
            return Parent.GroupByFormula(groupByReferent);
        }

        public AggregationFormula TopicFormula(Referent topicReferent)
        {
            if (m_topics.ContainsKey(topicReferent))
            {
                return m_topics[topicReferent];
            }
            return Parent.TopicFormula(topicReferent);
        }

        public static ReportLevel FindByAggregateReferent(IEnumerable<ReportLevel> reportLevels, Referent referent)
        {
            foreach (ReportLevel reportLevel in reportLevels)
            {
                if (object.Equals(reportLevel.AggregateReferent, referent))
                {
                    return reportLevel;
                }
            }
            return null;
        }
    }
}

/*
 * Builds a tree of ReportLevel objects from a report. The root level gets the report's group-by
 * restrictions and those aggregation formulas whose aggregate referent the report lists as a
 * topic. Each topic of a level then becomes a child level. That child is grouped by the
 * aggregation's referent, with the aggregation source as its group-by formula. Before recursing
 * into a child, the analyzer builds and converts the child's combined formula once as a check.
 */
using System.Collections.Generic;
using Jalrelix.LogicProcessing;
using Jalrelix.QueryViewing;
using Jalrelix.Utility;
using Jalrelix.Logic;
using Jalrelix.Reports;

namespace Jalrelix.QueryViewing
{
    /// <summary>
    /// This class takes a report with its dynamically defined formula (where join columns have been determined) 
    /// and build a heirarchical description of the inter-level relationships.
    /// </summary>
    public class ReportStructureAnalyzer
    {
        public ReportLevel Analyze(Report report)
        {
            int numIds = 0;
            Dictionary<Referent, Formula> groupBys = new Dictionary<Referent, Formula>();
            foreach (Referent referent in report.GroupByReferents)
            {
                // Each group-by referent's restriction formula becomes its generator at the root
                // level.
                Formula constraint = report.Restrictions[referent];
                groupBys[referent] = constraint;
                numIds++;
            }

            Formula formula = report.Formula;
            // some aggregate terms may start out as GroupBys in the original formula, but be dealt with as topics (older topics)
            IEnumerable<AggregationFormula> aggs = (new AggregationFormulaCollector(true)).Collect(formula);
            int numTopics = 0;
            Dictionary<Referent, AggregationFormula> topics = new Dictionary<Referent, AggregationFormula>();
            foreach (AggregationFormula agg in aggs)
            {
                Referent aggReferent = agg.AggregateReferent;
                // Only aggregations whose aggregate referent the report names as a topic are kept.
                // A later aggregation with the same aggregate referent overwrites an earlier one.
                if (report.TopicReferents.Contains(aggReferent))
                {
                    topics[aggReferent] = agg;
                    numTopics++;
                }
            }

            // The root has no aggregate referent and no parent. Its topics are ordered by word
            // index, not by the order in which they were collected.
            ReportLevel rootReportLevel =
                new ReportLevel(null, report.GroupByReferents,
                                report.Restrictions.IntersectKeys(report.GroupByReferents), Referent.SortReferentsByWordIndex(topics.Keys), 
                                topics, report.ReferentDescs, null);

            AnalyzeAggregateReferents(rootReportLevel, report.ReferentDescs);

            return rootReportLevel;
        }

        private void AnalyzeAggregateReferents(ReportLevel parentReportLevel, IEnumerable<ReferentDesc> referentDescs)
        {
            foreach (Referent topicReferent in parentReportLevel.TopicReferents)
            {
                AggregationFormula aggregationFormula = parentReportLevel.TopicFormula(topicReferent);

                // Each topic of the given level becomes one child level, built and checked in
                // Analyze.
                Analyze(parentReportLevel, aggregationFormula, referentDescs);
            }
        }

        private void Analyze(ReportLevel parentReportLevel, AggregationFormula aggregationFormula, IEnumerable<ReferentDesc> referentDescs)
        {
            IEnumerable<AggregationFormula> aggs = (new AggregationFormulaCollector(true)).Collect(aggregationFormula.Source);

            Dictionary<Referent, AggregationFormula> topics = new Dictionary<Referent, AggregationFormula>();
            foreach (AggregationFormula agg in aggs)
            {
            }

            Referent r = aggregationFormula.AggregateReferent;
            // The child's only group-by is the aggregation's referent, generated by the
            // aggregation source. GroupByFormula lookups for any other referent fall back through
            // Parent to the ancestor levels.
            ReportLevel reportLevel =
                new ReportLevel(r, new[] { aggregationFormula.Referent }, DictionaryMethods.CreateDictionary(aggregationFormula.Referent, aggregationFormula.Source), Referent.SortReferentsByWordIndex(topics.Keys), 
                    topics, referentDescs, parentReportLevel);
            DbgCheckFormula(reportLevel);
            AnalyzeAggregateReferents(reportLevel, referentDescs);
        }

        private void DbgCheckFormula(ReportLevel reportLevel)
        {
            // Builds the level's full formula over every group-by referent up to the root, keeps
            // only the formula half of the returned pair, and checks it. Any exception thrown by
            // formula building or conversion surfaces here, during analysis.
            DbgCheckFormula(reportLevel.Formula(reportLevel.AllGroupByReferents, reportLevel.TopicReferents).Second);
        }

        static private AggregationFormula FindAggregateFormula(Formula formula, Referent referent)
        {
            return (new AggregationFormulaCollector(true)).FindAggregateFormula(formula, referent);
        }

        /// <summary>
        /// Runs the conversion with the false flag only for its side effects. The converted formula
        /// is discarded.
        /// </summary>
        private void DbgCheckFormula(Formula formula)
        {
            (new ToExistentialAggregatesConvertor(false)).Convert(formula);
        }
    }
}

/*
 * Keeps, for one ReportLevel, a QuestionView and a current selection constraint for each referent.
 * There is a detail view under a made-up "topic ref" referent that groups by all group-by
 * referents, one view per group-by referent, and a grand-total view with no grouping. Reports,
 * columns and graphs for a referent are built by drilling its view with the selections of every
 * other referent. So a row picked in one view filters all the other views but never the view it
 * was picked in. DrillDown starts a fresh inspector on a child level.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Jalrelix.Logic;
using Jalrelix.Utility;
using Jalrelix.QuerySpecification;
using Jalrelix.Reports;

namespace Jalrelix.QueryViewing
{
	public class QuestionInspector
	{
		private ReportLevel                  m_reportLevel;
		private Dictionary<Referent, QuestionView>       m_questionViews =
			new Dictionary<Referent, QuestionView>();
		private List<Referent>               m_topicReferents;
		/// <summary>
		/// Has one entry for each key in m_questionViews. Changes replace the stored value with the
		/// one the constraint returns; the old value is not modified.
		/// </summary>
		private Dictionary<Referent, QuestionViewConstraint> m_selections =
			new Dictionary<Referent, QuestionViewConstraint>();
		
		public QuestionInspector(ReportLevel reportLevel)
		{
			m_reportLevel = reportLevel;
			
			//
			//  = Fill up the TopicReferents and QuestionView =
			//
			m_topicReferents = new List<Referent>();

            // StraightDetailViews
			AddStraightDetailViews(reportLevel);

            // QuestionViews
            foreach (Referent referent in reportLevel.AllGroupByReferents)
            {
                QuestionView view = new QuestionView(reportLevel, new Referent[]{referent});
                m_questionViews[referent] = view;
                m_selections[referent] = new QuestionViewConstraint(referent);
            }
            
            // GrandTotalReferent builds a new Referent on every call, so later lookups find this
            // entry only through Referent's own equality.
            m_questionViews[GrandTotalReferent] = new QuestionView(reportLevel, new Referent[]{});
            m_selections[GrandTotalReferent] = new QuestionViewConstraint(GrandTotalReferent);
		}
		
		private void AddStraightDetailViews(ReportLevel reportLevel)
		{
            Referent referent = new Referent("topic ref", -1);
            m_topicReferents.Add(referent);
            m_questionViews[referent] = new QuestionView(reportLevel, reportLevel.AllGroupByReferents);
            m_selections[referent] = new QuestionViewConstraint(referent);
		}
		
		private void AddDrilledDetailViews(ReportLevel reportLevel)
		{
			m_topicReferents.AddRange(reportLevel.TopicReferents);
			foreach (ReportLevel child in reportLevel.Children)
			{
				Referent topicReferent = child.AggregateReferent;
				m_topicReferents.AddIfNotPresent(topicReferent);
				m_questionViews[topicReferent] = new QuestionView(child, child.AllGroupByReferents);
				m_selections[topicReferent] = new QuestionViewConstraint(topicReferent);
			}
			
		}
		
		public Referent TopicReferent
		{
			// Returns null when the list is empty; after construction, the first entry is the
			// "topic ref" referent.
			get {return m_topicReferents.First((Referent)null);}
		}
		
		public IEnumerable<Referent> TopicReferents
		{
			get {return m_topicReferents;}
		}
		
		public IEnumerable<Referent> GroupByReferents
		{
			get {return m_reportLevel.AllGroupByReferents;}
		}
		
		public Referent GrandTotalReferent
		{
			get {return new Referent("", -1);}
		}
		
		public Report Report(Referent referent)
		{
			// An unknown referent makes the dictionary indexer throw KeyNotFoundException. The
			// same constraints are used both to drill the view and to build the report.
			QuestionView questionView = m_questionViews[referent];
			IEnumerable<QuestionViewConstraint> constraints = ApplicableConstraints(referent);
			questionView = questionView.GroupByDrillToConstraint(constraints);
			return questionView.Report(constraints);
		}
		
		public IEnumerable<ReportColumn> ReportColumns(Referent referent)
		{
			QuestionView questionView = m_questionViews[referent];
			IEnumerable<QuestionViewConstraint> constraints = ApplicableConstraints(referent);
			questionView = questionView.GroupByDrillToConstraint(constraints);
			return questionView.ReportColumns;
		}
		
		public bool SatisfiesColumnValueConstraint(Referent referent, IDictionary<string, object> columnValues)
		{
			return m_selections[referent].SatisfiesColumnValueConstraint(columnValues);
		}
		
		public void AddColumnValueConstraint(Referent referent, IDictionary<string, object> columnValues)
		{
			// Keeps only id-field values, re-keyed by their logical column name; the
			// main-description value goes along as text. For example, an id value of 7 and a
			// description of "Sales" give {logical id name: 7} and "Sales". If more than one
			// description column is passed, the last one wins.
			Dictionary<string, object> correctedColumnValues = new Dictionary<string, object>();
			IEnumerable<ReportColumn> reportColumns = ReportColumns(referent);
			string test = null;
			foreach (string columnName in columnValues.Keys)
			{
				// Column names are resolved against the drilled view's columns, so they must match
				// what ReportColumns returns for this referent.
				ReportColumn reportColumn = ReportColumn.Get(reportColumns, referent, columnName);
				if (reportColumn.IsOfKind(ColumnKindEnum.IdField))
				{
					correctedColumnValues[reportColumn.LogicalColumnName] = columnValues[columnName];
				}
				if (reportColumn.IsOfKind(ColumnKindEnum.MainDescriptionField))
				{
					test = columnValues[columnName].SafeToString();
				}
			}
			m_selections[referent] = m_selections[referent].AddColumnValueConstraint(correctedColumnValues, test);
		}
		
		public void ClearColumnValueConstraints(Referent referent)
		{
			// Replaces the referent's selection with the cleared one returned; the other
			// referents' selections stay as they are.
			m_selections[referent] = m_selections[referent].ClearConstraints();
		}
		
		public string ConstraintString(Referent referent)
		{
			// Returns null only when no other referent is registered. Otherwise it joins the
			// non-empty constraint strings with " and ", which can give an empty string.
			IEnumerable<QuestionViewConstraint> constraints = ApplicableConstraints(referent);
			if (constraints.IsEmpty())
				return null;
			StringBuilder result = new StringBuilder();
			string separator = "";
			foreach (QuestionViewConstraint selection in constraints)
			{
				string constraintsString = selection.ConstraintsString;
				if (constraintsString != null && constraintsString.Length > 0)
				{
					result.Append(separator);
					result.Append(constraintsString);
					separator = " and ";
				}
			}
			return result.ToString();
		}
		
		private IEnumerable<QuestionViewConstraint> ApplicableConstraints(Referent referent)
		{
			// Includes every other entry, including the detail and grand-total entries, and leaves
			// out only the referent's own.
			List<QuestionViewConstraint> constraints = new List<QuestionViewConstraint>();
			foreach (Referent referent1 in m_selections.Keys)
				if (!referent1.Equals(referent))
					constraints.Add(m_selections[referent1]);
			return constraints;
		}
		
		public GraphInfo GraphInfo(Referent referent)
		{
			// The referent itself is passed as the preferred main axis, so it becomes the first
			// axis.
			return new GraphInfo(m_questionViews[referent], referent, ApplicableConstraints(referent));
		}
		
		/// <summary>
		/// Drills on the column of onReferent: an inspector over the child level whose aggregate
		/// referent it is, grouped also by the referent aggregated there; null when onReferent
		/// aggregates no child level.
		/// </summary>
		public QuestionInspector DrillDown(Referent referent, Referent onReferent)
		{
			ReportLevel child = ReportLevel.FindByAggregateReferent(m_reportLevel.Children, onReferent);
			// The new inspector starts with empty selections; the selections held here are not
			// carried into it.
			return child == null ? null : new QuestionInspector(child);
		}
	}
}

/*
 * Describes a chart as a list of axis infos and a list of value infos. The lists are either passed
 * in directly or built from a QuestionView. When built, the view is first drilled with the given
 * constraints, and both lists are then taken from the drilled view's report columns. Axes come
 * from the core group-by and non-aggregate referents, with the preferred referent placed first.
 * Values come from the topic referents plus the aggregates that depend on all of those referents,
 * each matched to its count columns.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Jalrelix.Logic;
using Jalrelix.Reports;
using Jalrelix.Utility;
using Jalrelix.LogicProcessing;

namespace Jalrelix.QueryViewing
{
	public class GraphInfo
	{
		private List<GraphAxisInfo>  m_graphAxisInfos  = new List<GraphAxisInfo>();
		private List<GraphValueInfo> m_graphValueInfos = new List<GraphValueInfo>();
		
		/// <summary>
		/// AddRange copies the elements into this object's own lists, so later changes to the
		/// source sequences do not change the chart.
		/// </summary>
		public GraphInfo(IEnumerable<GraphAxisInfo> graphAxisInfos
						, IEnumerable<GraphValueInfo> graphValueInfos
						)
		{
			m_graphAxisInfos.AddRange(graphAxisInfos);
			m_graphValueInfos.AddRange(graphValueInfos);
		}
		
		/// <summary>
		/// Drilling must happen first, because both helper methods read the drilled view's formula,
		/// referents and report columns.
		/// </summary>
		public GraphInfo
		(	QuestionView    questionView
		,   Referent       prefferedMainAxisReferent
		,	IEnumerable<QuestionViewConstraint> questionViewConstraints
		)
		{
			//
			//  = Drill to NL function topics =
			//
			QuestionView drilledQuestionView = questionView.GroupByDrillToConstraint(questionViewConstraints);
			
			IEnumerable<ReportColumn> reportColumns = drilledQuestionView.ReportColumns;
			
			//
			//  = Axes =
			//
			List<GraphAxisInfo> graphAxisInfos = CreateGraphAxisInfos( questionViewConstraints
																	 , drilledQuestionView
																	 , prefferedMainAxisReferent
																	 , reportColumns
																	 );

			//
			//  = Value Columns =

			List<GraphValueInfo> graphValueInfos = CreateGraphValueInfos( questionView
																		, drilledQuestionView
																		, reportColumns
																		);

			m_graphAxisInfos.AddRange(graphAxisInfos);
			m_graphValueInfos.AddRange(graphValueInfos);
		}

		public string Height
		{
			// Returns a fixed height whatever the number of axes or values.
			get {return "4in";}
		}
		
		public string Label
		{
			// Builds "values vs. axes", joining each group with commas. For example, values
			// "Count" and "Total" with axis "Year" give "Count, Total vs. Year".
			get
			{
				StringBuilder stringBuilder = new StringBuilder();
				string separator = "";
				foreach (GraphValueInfo graphValueInfo in m_graphValueInfos)
				{
					stringBuilder.Append(separator);
					stringBuilder.Append(graphValueInfo.Label);
					separator = ", ";
				}
				// " vs. " is added only when both lists are non-empty, so a chart with values but
				// no axes gets just the value labels.
				if (m_graphAxisInfos.Count > 0 && m_graphValueInfos.Count > 0)
				{
					stringBuilder.Append(" vs. ");
				}
				separator = "";
				foreach (GraphAxisInfo graphAxisInfo in m_graphAxisInfos)
				{
					stringBuilder.Append(separator);
					stringBuilder.Append(graphAxisInfo.Label);
					separator = ", ";
				}
				return stringBuilder.ToString();
			}
		}
		
        
        /*
			Add graph axis info for core group by columns too. This makes it possible to graph things like
			occupation count cross employee job count.
		*/        
        private static List<GraphAxisInfo> CreateGraphAxisInfos
        ( IEnumerable<QuestionViewConstraint> questionViewConstraints
        , QuestionView drilledQuestionView
        , Referent      prefferedMainAxisReferent
        , IEnumerable<ReportColumn> reportColumns
        )
        {
			// Maps each topic referent to its constraint, so each candidate axis can look up how
			// it is narrowed.
			Dictionary<Referent, QuestionViewConstraint> questionViewConstraintsByTopicReferent
				= QuestionViewConstraint.ToDictionary(questionViewConstraints);
			// Builds the dependency map from the Second part of the drilled formula; it feeds
			// DependencyCollector.CoreSet just below.
			Dictionary<Referent, List<Set<Referent>>>  dependencies = new DependencyCollector().Collect(drilledQuestionView.Formula.Second);
			List<GraphAxisInfo> result = new List<GraphAxisInfo>();
			
			List<Referent> tempAxisReferents = new List<Referent>();
			tempAxisReferents.AddRange(DependencyCollector.CoreSet(drilledQuestionView.CurrentGroupByAndNonAggregateTopicReferents, dependencies));
			// Removing before inserting puts the preferred referent first exactly once. If it was
			// not in the core set, the insert still adds it at the front.
			tempAxisReferents.Remove(prefferedMainAxisReferent);
			tempAxisReferents.Insert(0, prefferedMainAxisReferent);
			
			foreach (Referent axisReferent in tempAxisReferents)
			{
				IEnumerable<ReportColumn> columnsForReferent
					= ReportColumn.Find(reportColumns, axisReferent, new ColumnKindEnum[]{ColumnKindEnum.IdField});
				IEnumerable<ReferentFunctionTerm> terms
					= ReportColumn.ToTerms(columnsForReferent);
				// A referent with no IdField columns gets no axis.
				if (terms.IsEmpty())
					continue;
				QuestionViewConstraint questionViewConstraint;
				// TryGetValue leaves the constraint null when the referent has no entry.
				questionViewConstraintsByTopicReferent.TryGetValue(axisReferent, out questionViewConstraint);
				// A referent whose constraint holds exactly one entry gets no axis. A referent
				// with no constraint, or with any other count, can get one.
				if (questionViewConstraint == null || questionViewConstraint.Constraints.Count() != 1)
				{
					//
					//  Additional columns for a referent
					//
					ReportColumn labelColumn = ReportColumn.Find(reportColumns, axisReferent, new ColumnKindEnum[]{ColumnKindEnum.MainDescriptionField}).First((ReportColumn)null);
					// An axis needs a MainDescriptionField column for its labels; without one, the
					// referent is dropped even though its id terms exist.
					if (labelColumn != null)
					{
						GraphAxisInfo graphAxisInfo = new GraphAxisInfo(terms, labelColumn.Term, axisReferent.SurfaceForm, labelColumn.Format);
						result.Add(graphAxisInfo);
					}
				}
            }
            return result;
		}
		
		private static List<GraphValueInfo> CreateGraphValueInfos(QuestionView questionView, QuestionView drilledQuestionView, IEnumerable<ReportColumn> reportColumns)
		{
			//
			//	Value Columns:
			//
			//	Names for columns for each level of grouping. This should include the aggregatebelow (the intersection of value)
			//
			List<Referent> valueReferents = new List<Referent>();
			// Topic referents always become values, and they come before any aggregate.
			valueReferents.AddRange(drilledQuestionView.TopicReferents);
			
			//
			//	determine functionally dependent aggregate referents
			//
			Dictionary<Referent, List<Set<Referent>>> dependencies = new DependencyCollector().Collect(drilledQuestionView.Formula.Second);
			foreach (Referent referent in drilledQuestionView.AggregateReferents)
			{
				// An aggregate is added only once, and only if DependencyCollector finds it
				// depends on every current group-by and non-aggregate topic referent.
				if (!valueReferents.Contains(referent)
					 && DependencyCollector.IsDependentOnAll(referent, drilledQuestionView.CurrentGroupByAndNonAggregateTopicReferents, dependencies))
				{
					valueReferents.Add(referent);
				}
			}
			
			List<GraphValueInfo> graphValueInfos = new List<GraphValueInfo>();
			foreach (Referent referent in valueReferents)
			{
				bool    found     = false;
				object  extraInfo = null;
				foreach (ReportColumn reportColumn in ReportColumn.FindIfSatisfiesOne(reportColumns, referent, new ColumnKindEnum[]{ColumnKindEnum.DISTINCT_COUNT, ColumnKindEnum.COUNT, ColumnKindEnum.BASIC_COUNT_REFERENCE}))
				{
					// Core-count and word-index columns are never graphed. extraInfo keeps the
					// ComparativeGroup of the last column accepted.
					if (!reportColumn.ColumnKinds.Contains(ColumnKindEnum.CORE_COUNT) && !reportColumn.ColumnKinds.Contains(ColumnKindEnum.WORD_INDEX))
					{
						graphValueInfos.Add(new GraphValueInfo(reportColumn.Term, reportColumn.Title, reportColumn.UnitsString, false));
						found     = true;
						extraInfo = reportColumn.ComparativeGroup;
					}
				}
				// For referents whose derivation starts with COUNT_WHOSE_TOPIC_IS_REFERENCED,
				// every other visible count column in the same comparative group is also added,
				// flagged true. The check on DbColumnName keeps a column from being added twice.
				if (found && referent.Derivation.StartsWith(ReferentDerivationEnum.COUNT_WHOSE_TOPIC_IS_REFERENCED.ToString()))
				{
					foreach (ReportColumn reportColumn in reportColumns)
					{
						if (reportColumn.IsOfKind(ColumnKindEnum.DISTINCT_COUNT) || reportColumn.IsOfKind(ColumnKindEnum.COUNT) || reportColumn.IsOfKind(ColumnKindEnum.BASIC_COUNT_REFERENCE))
						{
							if (   !reportColumn.IsOfKind(ColumnKindEnum.CORE_COUNT)
								&& !reportColumn.IsOfKind(ColumnKindEnum.HiddenField)
								&& reportColumn.ComparativeGroup.Equals(extraInfo)
								&& GraphValueInfo.Find(graphValueInfos, reportColumn.DbColumnName) == null
								)
							{
								graphValueInfos.Add(new GraphValueInfo(reportColumn.Term, reportColumn.Title, reportColumn.UnitsString, true));
							}
						}
					}
				}
			}
			return graphValueInfos;
		}
		
		public IEnumerable<GraphAxisInfo> GraphAxisInfos
		{
			get {return m_graphAxisInfos;}
		}

		public IEnumerable<GraphValueInfo> GraphValueInfos
		{
			get {return m_graphValueInfos;}
		}

		public override string ToString()
		{
			// Each list is joined with commas by the utility ToString overload.
			return
			 "Axis: " + m_graphAxisInfos.ToString(",") +
			 "Values: " + m_graphValueInfos.ToString(",");
		}
	}
}

/*
 * Holds the fixed description of one grouping level in a structured report: a name, the group-by
 * terms, a visibility formula, subreports, aggregations, field presentations and chart
 * descriptions. All members are read-only once built.
 */
using System.Collections.Generic;
using Jalrelix.Logic;
using Jalrelix.Utility;

namespace Jalrelix.QueryViewing
{
	public class Grouping
	{
		private readonly string m_name;
		private readonly IEnumerable<ReferentFunctionTerm> m_groupByTerms;
		private readonly Formula m_visibilityFormula;
		private readonly IList<StructuredReport> m_subReports;
		private readonly IList<Aggregation> m_aggregations;
		private readonly IList<FieldPresentation> m_fieldPresentations;
		private readonly IList<GraphInfo> m_chartDescriptions;

		public Grouping
			( string name
			, IEnumerable<ReferentFunctionTerm> groupByTerms
			, Formula visibilityFormula
			, IEnumerable<StructuredReport> subreports
			, IEnumerable<Aggregation> aggregations
			, IEnumerable<FieldPresentation> fieldPresentations
			, IEnumerable<GraphInfo> chartDescriptions)
		{
			m_name = name;
			// The List constructor copies the terms, so later changes to the caller's sequence do
			// not reach this grouping. A null sequence makes it throw ArgumentNullException.
			m_groupByTerms = new List<ReferentFunctionTerm>(groupByTerms);
			m_visibilityFormula = visibilityFormula;
			m_subReports = new List<StructuredReport>(subreports);
			m_aggregations = new List<Aggregation>(aggregations);
			m_fieldPresentations = CollectionMethods.CreateList(fieldPresentations);
			m_chartDescriptions = CollectionMethods.CreateList(chartDescriptions);
		}

		public string Name
		{
			get {return m_name;}
		}
		
		public IEnumerable<ReferentFunctionTerm> GroupByTerms
		{
			get {return m_groupByTerms;}
		}
		
		/// <summary>
		/// True exactly when there are no group-by terms, whatever the other settings are.
		/// </summary>
		public bool IsAllGrouping()
		{
			return m_groupByTerms.IsEmpty();
		}

		public Formula VisibiltyFormula
		{
			get {return m_visibilityFormula;}
		}

		public IEnumerable<StructuredReport> SubReports
		{
			get {return m_subReports;}
		}

		public IEnumerable<Aggregation> Aggregations
		{
			get {return m_aggregations;}
		}

		public IEnumerable<FieldPresentation> FieldPresentations
		{
			get {return m_fieldPresentations;}
		}
		
		public IEnumerable<GraphInfo> ChartDescriptions
		{
			get { return m_chartDescriptions; }
		}
	}
}

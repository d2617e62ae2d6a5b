/*
 * Turns a Report into a DbQuerySpec in two forms. RawQuerySpec names columns by their database
 * column names. HumanReadableQuerySpec names them by title and leaves out the core-count and
 * word-index columns. Both forms share the report formula, the grouping terms, the suppressed
 * count terms and the two flags given at construction. Columns are listed in referent order:
 * group-by referents first, then topic referents, then the formula's free referents sorted by word
 * index.
 */
using System;
using System.Collections.Generic;
using Jalrelix.Logic;
using Jalrelix.QuerySpecification;
using Jalrelix.Reports;
using Jalrelix.Utility;

namespace Jalrelix.QueryViewing
{
	public class QuerySpecificationBuilder
	{
		private Report m_report;
		private bool   m_suppressEmptyRows;
		private bool   m_collapseLevels;
		
		public QuerySpecificationBuilder
	  ( Jalrelix.Reports.Report report
	  , bool supressEmptyRows
	  , bool collapseLevels
	  ) 
		{
			m_report = report;
			m_suppressEmptyRows = supressEmptyRows;
			m_collapseLevels = collapseLevels;
		}
		
		/// <summary>
		/// Each call rebuilds the column list and the referent order from the report.
		/// </summary>
		public DbQuerySpec RawQuerySpec
		{
			get
			{
				List<DbQueryColumnSpec> dbQueryColumnSpecs = new List<DbQueryColumnSpec>();
				foreach (Referent referent in OrderedReferents())
				{
					foreach (ReportColumn reportColumn in ReportColumn.Find(m_report.ReportColumns, referent, new ColumnKindEnum[]{}))
					{
						dbQueryColumnSpecs.Add(new DbQueryColumnSpec(reportColumn.Term, reportColumn.DbColumnName));
					}
				}
				// Apart from the column specs, this fourth argument is the only one that differs
				// between the two specs: false here, true in HumanReadableQuerySpec.
				return new DbQuerySpec(Formula(), Groupings, dbQueryColumnSpecs, false, m_suppressEmptyRows, TermsToSupress, m_collapseLevels);
			}
		}
		
		public DbQuerySpec HumanReadableQuerySpec
		{
			get
			{
				List<DbQueryColumnSpec> dbQueryColumnSpecs = new List<DbQueryColumnSpec>();
				IEnumerable<ColumnKindEnum> notOfKinds = new ColumnKindEnum[]{};
				foreach (Referent referent in OrderedReferents())
				{
					foreach (ReportColumn reportColumn in ReportColumn.Find(m_report.ReportColumns, referent, notOfKinds))
					{
						// Internal count and word-index columns are left out of the readable form.
						if (reportColumn.IsOfKind(ColumnKindEnum.CORE_COUNT) || reportColumn.IsOfKind(ColumnKindEnum.WORD_INDEX))
							continue;
						
						// The name is the title plus a space. Names must be unique, so if two
						// columns are both titled "Total", only the first one's term is kept.
						string columnName = reportColumn.Title + " ";
						if (DbQueryColumnSpec.FindByColumnName(dbQueryColumnSpecs, columnName) == null)
							dbQueryColumnSpecs.Add(new DbQueryColumnSpec(reportColumn.Term, columnName));
					}
				}
				return new DbQuerySpec(Formula(), Groupings, dbQueryColumnSpecs, true, m_suppressEmptyRows, TermsToSupress, m_collapseLevels);
			}
		}
		
		private IEnumerable<Referent> OrderedReferents()
		{
			List<Referent> referents = new List<Referent>();
			referents.AddRange(m_report.GroupByReferents);
			referents.AddRange(m_report.TopicReferents);
			// Free referents come from the report formula and are appended last, in word-index
			// order.
			IEnumerable<Referent> freeReferents = new FreeReferentsCollector().Collect(Formula());
			IEnumerable<Referent> sortedFreeReferents = Jalrelix.Logic.Referent.SortReferentsByWordIndex(freeReferents);
			referents.AddIfNotPresent(sortedFreeReferents);
			return referents;
		}
		
		private List<ReferentFunctionTerm> Groupings
		{
			get
			{
				// For each group-by referent, its label columns are listed before its id columns,
				// in the report's group-by order.
				List<ReferentFunctionTerm> groupingTerms = new List<ReferentFunctionTerm>();
				foreach (Referent groupByReferent in m_report.GroupByReferents)
				{
					foreach (ReportColumn labelColumn in ReportColumn.Find(m_report.ReportColumns, groupByReferent, new ColumnKindEnum[]{ColumnKindEnum.MainDescriptionField}))
						groupingTerms.Add(labelColumn.Term);
					
					foreach (ReportColumn groupColumn in ReportColumn.Find(m_report.ReportColumns, groupByReferent, new ColumnKindEnum[]{ColumnKindEnum.IdField}))
						groupingTerms.Add(groupColumn.Term);
				}
				return groupingTerms;
			}
		}
		
		private Formula Formula()
		{
			return m_report.Formula;
		}
		
		private IEnumerable<ReferentFunctionTerm> TermsToSupress
		{
			get
			{
				// Suppresses count and distinct-count columns that are not word-index columns,
				// whose referent is not a group-by referent, and whose derivation does not contain
				// REFERENCE or BASIC_COUNTED_REFENCE. Contains matches substrings, so a derivation
				// such as COUNT_WHOSE_TOPIC_IS_REFERENCED also counts as containing REFERENCE.
				List<ReferentFunctionTerm> functionTerms = new List<ReferentFunctionTerm>();
				foreach (ReportColumn reportColumn in m_report.ReportColumns)
				{
					if (!reportColumn.IsOfKind(ColumnKindEnum.WORD_INDEX))
					{
						if (reportColumn.IsOfKind(ColumnKindEnum.DISTINCT_COUNT) || reportColumn.IsOfKind(ColumnKindEnum.COUNT))
						{
							if (   !m_report.GroupByReferents.Contains(reportColumn.Referent)
								&& !reportColumn.Referent.Derivation.Contains(ReferentDerivationEnum.REFERENCE.ToString())
								&& !reportColumn.Referent.Derivation.Contains(ReferentDerivationEnum.BASIC_COUNTED_REFENCE.ToString())
								)
							{
								functionTerms.Add(reportColumn.Term);
							}
						}
					}
				}
				return functionTerms;
			}
		}
	}
}

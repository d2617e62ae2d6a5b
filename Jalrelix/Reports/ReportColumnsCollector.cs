/*
 * Works out the report columns a formula produces. For each free referent it picks a path. A
 * referent that results from an aggregation formula, or one that is projected, gets aggregate
 * columns built from its unary predicate; any other free referent gets plain detail columns. The
 * descriptions given to the constructor are searched with ReferentDesc.Find to supply hiddenness,
 * display name and comparative group for each column.
 */
using System;
using System.Collections.Generic;

using Jalrelix.Logic;
using Jalrelix.LogicProcessing;
using Jalrelix.Utility;


namespace Jalrelix.Reports
{
	public class ReportColumnsCollector
	{
		public ReportColumnsCollector(IEnumerable<ReferentDesc> referentDescs)
		{
			m_referentDescs.AddRange(referentDescs);
		}

		public IEnumerable<ReportColumn> Collect(Formula formula)
		{
			IEnumerable<Referent> freeReferents = (new FreeReferentsCollector()).Collect(formula);
			IEnumerable<AggregationFormula> aggregateFormulas = new AggregationFormulaCollector(false).Collect(formula);
			IEnumerable<Referent> projectedReferents = new ProjectionFormulaCollector().CollectProjectionReferents(formula);
			List<ReportColumn> result = new List<ReportColumn>();
			foreach(Referent freeReferent in freeReferents)
			{
				bool isAggregate = false;
				Referent aggregatedFromReferent = null;
				AggregationFormula af = null;
				// Only the first aggregation formula whose AggregateReferent equals the free
				// referent is used.
				foreach(AggregationFormula aggregateFormula in aggregateFormulas)
				{
					if(aggregateFormula.AggregateReferent.Equals(freeReferent))
					{
						isAggregate = true;
						aggregatedFromReferent = aggregateFormula.Referent;
						af = aggregateFormula;
						break;
					}
				}

				if(isAggregate)
				{
					// For an aggregate, the predicate is looked up in the aggregation's source
					// under the referent being aggregated, not under the free referent itself.
					IDictionary<Referent, IUnaryPredicate> dict = new UnaryPredicateCollector(false, true).Collect(af.Source);
					IUnaryPredicate up = dict[aggregatedFromReferent];

					AddAggregateReportColumns(result, freeReferent, up);
				}
				else if(CollectionMethods.Contains(projectedReferents, freeReferent))
				{
					IDictionary<Referent, IUnaryPredicate> dict = new UnaryPredicateCollector(false, true).Collect(formula);
					IUnaryPredicate up = dict[freeReferent];

					AddAggregateReportColumns(result, freeReferent, up);
				}
				else
				{
					IDictionary<Referent, IUnaryPredicate> dict = new UnaryPredicateCollector(false, true).Collect(formula);
					IUnaryPredicate up = dict[freeReferent];

					AddNonaggregateReportColumns(result, freeReferent, up);
				}
			}

			return result;
		}

		/// <summary>
		/// Adds one column for each referent function of the predicate that has no term; computed
		/// columns are skipped. The cast and the use of desc expect every referent function to be a
		/// ColumnDef and a description to exist for the referent.
		/// </summary>
		private void AddNonaggregateReportColumns(List<ReportColumn> result, Referent freeReferent, IUnaryPredicate unaryPredicate)
		{
			ReferentDesc desc = ReferentDesc.Find(m_referentDescs, freeReferent);
			foreach(ReferentFunction rf in unaryPredicate.ReferentFunctions)
			{
				ColumnDef cd = rf as ColumnDef;
				if(rf.Term == null) // It's from source relation.
				{
					List<ColumnKindEnum> columnKinds = new List<ColumnKindEnum>();
					columnKinds.AddRange(cd.ColumnKinds);
					if(CollectionMethods.Contains(desc.ColumnKinds, ColumnKindEnum.HiddenField)) // If hidden within description, make hidden here, too.
					{
						columnKinds.Add(ColumnKindEnum.HiddenField);
					}
					ReportColumn rc = new ReportColumn(freeReferent, cd.Name, unaryPredicate.Name, cd.Title
						, columnKinds, cd.UnitsString, cd.Format, cd.Alignment, desc.ComparativeGroup, null);
					result.Add(rc);
				}
			}
		}

		/// <summary>
		/// Keeps count columns and columns whose default aggregation is anything but Last. A detail
		/// count becomes an aggregate count: DetailCount and OneCount are removed, AggregateCount
		/// is added, and the title becomes the description's nice name. For example, a count column
		/// titled "Count" under a description named "Customers" ends up titled "Customers".
		/// </summary>
		private void AddAggregateReportColumns(List<ReportColumn> result, Referent freeReferent, IUnaryPredicate unaryPredicate)
		{
			ReferentDesc desc = ReferentDesc.Find(m_referentDescs, freeReferent);
			foreach(ReferentFunction rf in unaryPredicate.ReferentFunctions)
			{
				ColumnDef cd = rf as ColumnDef;
				if(cd.IsCount || !cd.DefaultAggregation.Equals(AggregationEnum.Last)) // Doesn't make sense to aggregate these column anyway.
				{
					List<ColumnKindEnum> columnKinds = new List<ColumnKindEnum>();
					columnKinds.AddRange(cd.ColumnKinds);

					if(CollectionMethods.Contains(desc.ColumnKinds, ColumnKindEnum.HiddenField)) // If hidden within description, make hidden here too.
					{
						columnKinds.Add(ColumnKindEnum.HiddenField);
					}

					if(columnKinds.Contains(ColumnKindEnum.DetailCount))
					{
						columnKinds.Remove(ColumnKindEnum.DetailCount);
						columnKinds.Remove(ColumnKindEnum.OneCount);
						columnKinds.Add(ColumnKindEnum.AggregateCount); // Indicates that this is not a simple detail count any more.
					}

					// If used as an aggregate count, the title is misleading.
					string title = cd.Title;
					if(columnKinds.Contains(ColumnKindEnum.AggregateCount))
					{
						title = desc.NiceName;
					}
						
					ReportColumn rc = new ReportColumn(freeReferent, cd.Name, unaryPredicate.Name, title
						, columnKinds
						, cd.UnitsString, cd.Format, cd.Alignment, desc.ComparativeGroup, null);
					result.Add(rc);
				}
			}
		}

		private List<ReferentDesc> m_referentDescs = new List<ReferentDesc>();
	}
}

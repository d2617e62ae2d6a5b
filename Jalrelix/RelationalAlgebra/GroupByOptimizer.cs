/*
 * Removes grouping that cannot merge rows. When a projection's plain-column group-by names contain
 * a unique key of its source, each group holds one row, so the projection is rebuilt with no
 * group-by flags and with aggregates stripped from its other columns. Other projections, and all
 * other row sets, are copied by RowSetMapper, which still recurses into sources.
 */
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;
using Jalrelix.Utility;

namespace Jalrelix.RelationalAlgebra
{
	public class GroupByOptimizer : RowSetMapper
	{
		public GroupByOptimizer()
		{ }

		public RowSet Optimize(RowSet rowSet)
		{
			return Visit(rowSet);
		}

		public override RowSet Visit(Projection projection)
		{
			IEnumerable<Set<string>> uniqueKeys = new UniqueKeyCollector().CollectUniqueKeys(projection.Source);
			Set<string> groupByColumnNames = 
				GroupByExpressionColumnNames(projection.ProjectionColumns);
			// With no plain-column group-by there is nothing to prove unique, so the projection is
			// copied as it is.
			if (groupByColumnNames.Count == 0)
			{
				return base.Visit(projection);
			}

			bool unique = false;
			foreach (Set<string> uniqueKey in uniqueKeys)
			{
				if (uniqueKey.IsSubsetOf(groupByColumnNames))
				{
					unique = true;
					break;
				}
			}

			if (unique == false)
			{
				return base.Visit(projection);
			}
			else
			{
				List<ProjectionColumn> pcs = new List<ProjectionColumn>();
				foreach (ProjectionColumn pc in projection.ProjectionColumns)
				{
					if (pc.IsGroupBy)
					{
						pcs.Add(new ProjectionColumn(pc.ColumnName, pc.Expression, false));
					}
					else
					{
						// For key {Id} and group-by column Id, a column (Sum Price) becomes Price.
						pcs.Add(new ProjectionColumn(pc.ColumnName, new AggregateFunctionRemover().RemoveAggregateFunctions(pc.Expression), false));
					}
				}

				return new Projection(Visit(projection.Source), pcs);
			}
		}

		private Set<string> GroupByExpressionColumnNames(IEnumerable<ProjectionColumn> projectionColumns)
		{
			Set<string> groupByColumnNames = new Set<string>();
			foreach (ProjectionColumn pc in projectionColumns)
			{
				if (pc.IsGroupBy)
				{
					Column groupByColumn = pc.Expression as Column;
					if (groupByColumn != null)
					{
						groupByColumnNames.Add(groupByColumn.ColumnName);
					}
				} 
			}
			return groupByColumnNames;
		}
	}
}

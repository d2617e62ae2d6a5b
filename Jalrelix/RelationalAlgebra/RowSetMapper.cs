/*
 * Copies a row set tree bottom-up, rebuilding each filter, order constraint, projection and join
 * around its mapped sources and reusing table instances; subclasses override single cases.
 */
using System.Data.Common;
using Jalrelix.Utility;

namespace Jalrelix.RelationalAlgebra
{
	public class RowSetMapper : RowSetVisitor<RowSet>
	{
		protected override RowSet Visit(RowSet rowSet)
		{
			// Null sources map to null, so a node with no source is rebuilt with none.
			if (rowSet == null)
			{
				return null;
			}
			return base.Visit(rowSet);
		}

		public override RowSet Visit(Filter filter)
		{
			return new Filter(Visit(filter.Source), filter.Expression);
		}

		public override RowSet Visit(OrderConstraint orderConstraint)
		{
			return new OrderConstraint(Visit(orderConstraint.Source), orderConstraint.OrderByExpressions,
				orderConstraint.PartitionExpressions, orderConstraint.MinRank, orderConstraint.MaxRank);
		}

		public override RowSet Visit(Projection projection)
		{
			// The new Projection re-runs its column check against the mapped source.
			return new Projection(Visit(projection.Source), projection.ProjectionColumns);
		}

		public override RowSet Visit(Join join)
		{
			return new Join(Visit(join.Left), Visit(join.Right), join.JoinType, join.Expression);
		}

		public override RowSet Visit(Table table)
		{
			return table;
		}
	}
}

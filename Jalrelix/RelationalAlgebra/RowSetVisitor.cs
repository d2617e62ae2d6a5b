/*
 * Double-dispatch visitor over the five row set kinds: the protected Visit(RowSet) hands the node
 * back so it calls the overload for its concrete type.
 */
using System.Data.Common;


namespace Jalrelix.RelationalAlgebra
{
	public abstract class RowSetVisitor<T>
	{
		public abstract T Visit(Table table);
		public abstract T Visit(OrderConstraint orderConstraint);
		public abstract T Visit(Filter filter);
		public abstract T Visit(Join join);
		public abstract T Visit(Projection projection);

		protected virtual T Visit(RowSet rowSet)
		{
			return rowSet.Visit(this);
		}
	}
}

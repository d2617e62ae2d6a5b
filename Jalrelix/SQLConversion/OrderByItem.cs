/*
 * Holds one ORDER BY entry as already-rendered SQL text plus a direction. Instances are never
 * changed after construction, so Reverse builds a new item instead of altering this one.
 */
using Jalrelix.RelationalAlgebra;

namespace Jalrelix.SQLConversion
{
	public class OrderByItem
	{
		private string m_expressionString;
		private OrderDirectionEnum m_orderDirection;

		public OrderByItem(string expressionString, OrderDirectionEnum orderDirection)
		{
			m_expressionString = expressionString;
			m_orderDirection = orderDirection;
		}

		public string ExpressionString { get { return m_expressionString; } }
		public OrderDirectionEnum OrderDirection { get { return m_orderDirection; } }

		public OrderByItem Reverse()
		{
			// Only Ascending flips to Descending; every other direction value becomes Ascending.
			return new OrderByItem(m_expressionString, m_orderDirection == OrderDirectionEnum.Ascending ? OrderDirectionEnum.Descending : OrderDirectionEnum.Ascending);
		}

		public override string ToString()
		{
			return "order by item expr: " + m_expressionString + " direction: " + m_orderDirection.ToString();
		}
	}
}

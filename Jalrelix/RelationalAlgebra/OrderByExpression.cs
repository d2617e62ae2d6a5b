/*
 * Pairs a sort expression with its direction; both are set in the constructor and only read
 * afterwards.
 */
using Jalrelix.Utility;

namespace Jalrelix.RelationalAlgebra
{
	public class OrderByExpression
	{
		private Expression m_expression;
		private OrderDirectionEnum m_orderDirection;

		public OrderByExpression(Expression expression, OrderDirectionEnum orderDirection) 
		{
			m_expression = expression;
			m_orderDirection = orderDirection;
		}

		public Expression Expression
		{
			get { return m_expression; }
		}

		public OrderDirectionEnum OrderDirection
		{
			get { return m_orderDirection; }
		}

		public override string ToString()
		{
			// The expression's own ToString is called here, so a null expression throws.
			return "order expr: " + m_expression.ToString() + " dir: " + m_orderDirection;
		}

	}
}

/*
 * Rewrites an expression by replacing each aggregate operator with its first argument, itself
 * rewritten, so (Sum (Max x)) becomes x; every other node is copied through ExpressionMapper.
 */
using System.Data.Common;
using Jalrelix.Utility;

namespace Jalrelix.RelationalAlgebra
{
	public class AggregateFunctionRemover : ExpressionMapper
	{
		public Expression RemoveAggregateFunctions(Expression expression)
		{
			return Visit(expression);
		}

		public override Expression Visit(Operator operatorExpression)
		{
			if (Operator.IsAggregateFunction(operatorExpression.Op))
			{
				return Visit(operatorExpression.Args[0]);
			}
			return base.Visit(operatorExpression);
		}

	}
}

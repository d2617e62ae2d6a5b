/*
 * Answers whether an expression tree holds an aggregate operator at any depth, by a depth-first
 * visit that returns false at leaves and stops with true at the first aggregate it meets.
 */
namespace Jalrelix.RelationalAlgebra
{
	public class AggregateChecker : ExpressionVisitor<bool>
	{
		public AggregateChecker()
		{ }

		public bool ContainsAggregates(Expression expression)
		{
			return Visit(expression);
		}

		public override bool Visit(Column column)
		{
			return false;
		}

		public override bool Visit(Constant constant)
		{
			return false;
		}

		/// <summary>
		/// Args are searched before the operator itself, so (Plus a (Sum b)) returns true from the
		/// nested Sum even though Plus is not an aggregate.
		/// </summary>
		public override bool Visit(Operator operatorExpression)
		{
			foreach (Expression arg in operatorExpression.Args)
			{
				if (Visit(arg))
				{
					return true;
				}
			}

			switch (operatorExpression.Op)
			{
				case OperatorEnum.Sum:
				case OperatorEnum.Count:
				case OperatorEnum.CountDistinct:
				case OperatorEnum.Avg:
				case OperatorEnum.Min:
				case OperatorEnum.Max:
					return true;
			}

			return false;
		}

		public override bool Visit(Param param)
		{
			return false;
		}

		public override bool Visit(SQLString sqlString)
		{
			throw new ExpressionException("Cannot determine whether a sql string contains an aggregate.");
		}

	}
}

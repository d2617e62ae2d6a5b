/*
 * Identity rewrite of an expression tree for subclasses to override at selected nodes: leaves come
 * back as the same instances, while every Operator is rebuilt with its mapped args.
 */
using System.Data.Common;
using Jalrelix.Utility;
using System.Collections.Generic;

namespace Jalrelix.RelationalAlgebra
{
	public class ExpressionMapper : ExpressionVisitor<Expression>
	{
		public Expression Map(Expression expression)
		{
			return Visit(expression);
		}

		public override Expression Visit(Constant constant)
		{
			return constant;
		}

		public override Expression Visit(Column column)
		{
			return column;
		}

		public override Expression Visit(Param param)
		{
			return param;
		}

		public override Expression Visit(Operator operatorExpression)
		{
			List<Expression> exprs = new List<Expression>();
			foreach (Expression expr in operatorExpression.Args)
			{
				// Args go back through Map, so a subclass override of a leaf visit takes effect at
				// any depth.
				exprs.Add(Map(expr));
			}
			return new Operator(operatorExpression.Op, exprs);
		}

		public override Expression Visit(SQLString sqlString)
		{
			return sqlString;
		}
	}
}

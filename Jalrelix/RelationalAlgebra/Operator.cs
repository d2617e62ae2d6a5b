/*
 * Interior node of the expression tree: an OperatorEnum applied to an ordered argument list, with
 * a static test for the six aggregate operators that AggregateFunctionRemover relies on.
 */
using System;
using Jalrelix.Utility;
using System.Collections.Generic;

namespace Jalrelix.RelationalAlgebra
{
	[Serializable()]
	public class Operator : Expression
	{
		private OperatorEnum m_operator;
		private List<Expression> m_args = new List<Expression>();

		public Operator(OperatorEnum op, Expression arg1) : this(op, new Expression[] { arg1 })
		{ }

		public Operator(OperatorEnum op, Expression arg1, Expression arg2) : this(op, new Expression[] { arg1, arg2 })
		{ }

		public Operator(OperatorEnum op, Expression arg1, Expression arg2, Expression arg3) : this(op, new Expression[] { arg1, arg2, arg3 })
		{ }

		public Operator(OperatorEnum op, IEnumerable<Expression> args)
		{
			m_operator = op;
			// A null args sequence gives an operator with no args.
			if (args != null)
			{
				m_args.AddRange(args);
			}
		}

		public OperatorEnum Op
		{
			get { return m_operator; }
		}

		/// <summary>
		/// Returns the stored list itself, so changes made through it alter this operator.
		/// </summary>
		public IList<Expression> Args
		{
			get { return m_args; }
		}

		public override T Visit<T>(ExpressionVisitor<T> expressionVisitor)
		{
			return expressionVisitor.Visit(this);
		}

		public static bool IsAggregateFunction(OperatorEnum op)
		{
			switch (op)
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

		/// <summary>
		/// Renders a parenthesised form with the operator name first and the args after it.
		/// </summary>
		public override string ToString()
		{
			return "(" + m_operator.ToString() + " " + m_args.ToString(" ") + ")";
		}

	}
}

/*
 * Gathers the distinct column names referenced by one or more expressions, doing all the work in
 * the constructor and exposing the result through ColumnNames. Operators union their args' names,
 * while constants and params contribute nothing and SQL strings raise ExpressionException. An
 * optional table name restricts the result to columns qualified with exactly that table.
 */
using System;
using System.Collections.Generic;
using Jalrelix.Utility;

namespace Jalrelix.RelationalAlgebra
{
	public class ExpressionColumnNameCollector : ExpressionVisitor<IEnumerable<string>>
	{
		private Set<string> m_columnNames;
		private string m_tableName;

		public ExpressionColumnNameCollector(Expression expression)
			: this(expression, null)
		{
		}

		public ExpressionColumnNameCollector(Expression expression, string tableName)
			: this(new Expression[] { expression }, tableName)
		{ }

		public ExpressionColumnNameCollector(IEnumerable<Expression> expressions)
			: this(expressions, null)
		{ }

		public ExpressionColumnNameCollector(IEnumerable<Expression> expressions, string tableName)
		{
			m_tableName = tableName;
			m_columnNames = new Set<string>();
			foreach (Expression expr in expressions)
			{
				IEnumerable<string> columnNames = Visit(expr);
				// Constant and Param visits return null, so that result is skipped rather than
				// added.
				if (columnNames != null)
				{
					m_columnNames.AddRange(columnNames);
				}
			}
		}

		public IEnumerable<string> ColumnNames
		{
			get { return m_columnNames; }
		}

		public override IEnumerable<string> Visit(Column column)
		{
			List<string> l = new List<string>();
			// Only the bare column name is kept, so with no table filter T.Id and U.Id both
			// collapse to Id; with filter T, an unqualified column has a null TableName and is
			// left out.
			if (m_tableName == null || m_tableName.Equals(column.TableName))
			{
				l.Add(column.ColumnName);
			}
			return l;
		}

		public override IEnumerable<string> Visit(Constant constant)
		{
			return null;
		}

		public override IEnumerable<string> Visit(Param param)
		{
			return null;
		}

		public override IEnumerable<string> Visit(SQLString sqlString)
		{
			throw new ExpressionException("Cannot collect column names from a sql string.");
		}

		public override IEnumerable<string> Visit(Operator operatorExpression)
		{
			Set<string> result = new Set<string>();
			foreach (Expression arg in operatorExpression.Args)
			{
				IEnumerable<string> argColNames = Visit(arg);
				if (argColNames != null)
				{
					result.AddRange(argColNames);
				}
			}
			return result;
		}

	}
}

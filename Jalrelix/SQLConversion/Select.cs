/*
 * Pairs an output column name with its rendered SQL text and the expression it came from, so
 * columns can later be mapped back to expressions.
 */
using Jalrelix.RelationalAlgebra;

namespace Jalrelix.SQLConversion
{
	public class Select
	{
		private string m_columnName;
		private string m_sql;
		private Expression m_expression;

		public Select(string columnName, string sql, Expression expression)
		{
			m_columnName = columnName;
			m_sql = sql;
			m_expression = expression;
		}

		public string ColumnName { get { return m_columnName; } }
		public string SQL { get { return m_sql; } }
		public Expression Expression { get { return m_expression; } }
	}
}

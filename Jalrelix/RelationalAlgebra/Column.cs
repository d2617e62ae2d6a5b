/*
 * Represents a column reference in an expression tree: a column name with an optional table
 * qualifier, which ExpressionColumnNameCollector uses to filter names by table.
 */
using System;
using Jalrelix.Utility;

namespace Jalrelix.RelationalAlgebra
{
	[Serializable()]
	public class Column : Expression
	{
		public const string LeftTableName = "LeftTable";
		public const string RightTableName = "RightTable";

		private string m_tableName;
		private string m_columnName;

		public Column(string columnName) : this(null, columnName)
		{
		}

		public Column(string tableName, string columnName)
		{
			m_tableName = tableName;
			m_columnName = columnName;
		}

		public string TableName
		{
			get { return m_tableName; }
		}

		public string ColumnName
		{
			get { return m_columnName; }
		}

		public override T Visit<T>(ExpressionVisitor<T> expressionVisitor)
		{
			return expressionVisitor.Visit(this);
		}

		public override string ToString()
		{
			string result = m_columnName;
			// A null table name renders the bare column, so Column("Id") prints Id and Column("T",
			// "Id") prints T.Id.
			if (m_tableName != null)
			{
				result = m_tableName + "." + m_columnName;
			}
			return result;
		}
	}

}

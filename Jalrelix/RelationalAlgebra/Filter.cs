/*
 * Represents a row filter: a source rowset paired with the Expression its rows must satisfy,
 * printed as an indented tree.
 */
namespace Jalrelix.RelationalAlgebra
{
using System;
	/// <summary>
	/// Filter of a rowset.
	/// </summary>
    [Serializable]
	public class Filter : RowSet
	{
		private RowSet m_source;
		private Expression m_expression;

		public Filter(RowSet source, Expression expression)
		{
			// Column names are checked against the source before any field is set, with no table
			// qualifier, unlike Join's LeftTable and RightTable checks.
			CheckColumnNames(source, expression, null);

			m_source = source;
			m_expression = expression;
		}

		public RowSet Source
		{
			get
			{
				return m_source;
			}
		}

		public Expression Expression
		{
			get
			{
				return m_expression;
			}
		}

		public override T Visit<T>(RowSetVisitor<T> rowSetVisitor)
		{
			return rowSetVisitor.Visit(this);
		}

		public override string ToString()
		{
			return Jalrelix.Utility.StringMethods.IndentNewLines("filter " + m_expression + "\n" + m_source);
		}
	}
}

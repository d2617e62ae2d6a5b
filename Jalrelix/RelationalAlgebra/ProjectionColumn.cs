/*
 * Describes one output column of a projection: its output name, the expression computing it, and
 * whether it is a group-by column; static helpers list the output names or the source names the
 * expressions use.
 */
using System;
using System.Collections.Generic;
using Jalrelix.Utility;

namespace Jalrelix.RelationalAlgebra
{
	[Serializable()]
	public class ProjectionColumn
	{
		private string m_columnName;
		private Expression m_expression;
		private bool m_isGroupBy;

		public static List<string> ColumnNames(IEnumerable<ProjectionColumn> projectionColumns)
		{
			// Both helpers return null for a null input rather than an empty list.
			if (projectionColumns == null)
			{
				return null;
			}
			List<string> result = new List<string>();
			foreach (ProjectionColumn pc in projectionColumns)
			{
				result.Add(pc.m_columnName);
			}
			return result;
		}

		public static List<string> ExpressionsColumnNames(IEnumerable<ProjectionColumn> projectionColumns)
		{
			if (projectionColumns == null)
			{
				return null;
			}
			List<string> result = new List<string>();
			foreach (ProjectionColumn pc in projectionColumns)
			{
				ExpressionColumnNameCollector collector =
					new ExpressionColumnNameCollector(pc.Expression);
				// Each collector yields distinct names for its own expression, but the list keeps
				// repeats across columns, so two columns both reading Price give Price twice.
				result.AddRange(collector.ColumnNames);
			}
			return result;
		}


		public ProjectionColumn(string columnName, Expression expression, bool isGroupBy)
		{
			m_columnName = columnName;
			m_expression = expression;
			m_isGroupBy = isGroupBy;
		}

		public string ColumnName
		{
			get { return m_columnName; }
		}

		public Expression Expression
		{
			get { return m_expression; }
		}

		public bool IsGroupBy
		{
			get { return m_isGroupBy; }
		}

		public override string ToString()
		{
			return "column: " + m_columnName + " expr: " + m_expression.ToString() + " groupby: " + m_isGroupBy;
		}
	}
}

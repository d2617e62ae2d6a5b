/*
 * Base of the row set tree, with visitor dispatch and checks that the column names an expression
 * uses exist in a source row set.
 */
using System;
using Jalrelix.Utility;
using System.Collections.Generic;

namespace Jalrelix.RelationalAlgebra
{
	[Serializable()]
	public abstract class RowSet
	{
		public abstract T Visit<T>(RowSetVisitor<T> rowSetVisitor);

		protected void CheckColumnNames(RowSet rowSet, IEnumerable<Expression> expressions, string tableName)
		{
			if (expressions != null)
			{
				foreach (Expression expression in expressions)
				{
					CheckColumnNames(rowSet, expression, tableName);
				}
			}
		}

		protected void CheckColumnNames(RowSet rowSet, Expression expression, string tableName)
		{
			ExpressionColumnNameCollector collector =
				new ExpressionColumnNameCollector(expression, tableName);
			// With a table name, only columns qualified by that table are checked.
			CheckColumnNames(rowSet, collector.ColumnNames);
		}

		protected void CheckColumnNames(RowSet rowSet, IEnumerable<string> columnNames)
		{
			IEnumerable<string> rowSetColumnNames = null;
			if (rowSet == null)
			{
				// A null row set offers no columns, so any referenced name fails the check.
				rowSetColumnNames = new Set<string>();
			}
			else
			{
				ColumnNameCollector columnNameCollector = new ColumnNameCollector(rowSet);
				rowSetColumnNames = columnNameCollector.Names;
			}

			Set<string> difference = columnNames.Subtract(rowSetColumnNames);
			// Any referenced name the row set lacks makes the check throw ArgumentException
			// listing them.
			if (!difference.IsEmpty)
			{
				throw new ArgumentException(
						"The following column names are not present in the source row set: " + difference.ToString(),
						"orderByExpression");
			}
		}

	}
}

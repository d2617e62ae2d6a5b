using System.Collections.Generic;

namespace Jalrelix.RelationalAlgebra
{
	/// <summary>
	/// Maps column name to column name.
	/// </summary>
	public class ColumnNameMapper : ExpressionMapper
	{
		private Dictionary<string, string> m_columnNameToColumnNameMap = new Dictionary<string, string>();

		public ColumnNameMapper(Dictionary<string, string> columnNameToColumnNameMap)
		{
			m_columnNameToColumnNameMap = columnNameToColumnNameMap;
		}

		public override Expression Visit(Column column)
		{
			string mappedColumnName = null;
			// Unmapped names keep the original Column object. Mapped ones get a new Column without
			// a table name.
			m_columnNameToColumnNameMap.TryGetValue(column.ColumnName, out mappedColumnName);
			if (mappedColumnName == null)
			{
				return column; // cannot map column name, return the column as-is.
			}
			return new Column(mappedColumnName);
		}
	}
}

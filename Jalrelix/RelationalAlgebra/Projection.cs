using System;
using Jalrelix.Utility;
using System.Collections.Generic;

namespace Jalrelix.RelationalAlgebra
{
	/// <summary>
	/// DO NOT REFERENCE, INHERIT FROM, or CONSUME this class unless you are a Jalrelix
	/// framework core developer. This class exists solely as a standard for canonical
	/// descriptions of requested data. Any access to members declared with the word
	/// 'internal' are not governed by semantic versioning rules like the rest of the framework.
	/// Understanding of the contents are uninformative to anyone who is not a Jalrelix framework
	/// core developer.
	/// </summary>
	[Serializable()]
	public class Projection : RowSet
	{
		private RowSet m_source;
		private List<ProjectionColumn> m_projectionColumns = new List<ProjectionColumn>();

		/// <summary>
		/// Every projection expression is checked against the source before anything is stored, so
		/// a bad column leaves no half-built projection.
		/// </summary>
		public Projection(RowSet source, IEnumerable<ProjectionColumn> projectionColumns)
		{
			if (projectionColumns != null)
			{
				foreach (ProjectionColumn pc in projectionColumns)
				{
					CheckColumnNames(source, pc.Expression, null);
				}
			}

			m_source = source;
			if (projectionColumns != null)
			{
				m_projectionColumns.AddRange(projectionColumns);
			}
		}

		public RowSet Source
		{
			get { return m_source; }
		}

		public IEnumerable<ProjectionColumn> ProjectionColumns
		{
			get { return m_projectionColumns; }
		}

		/// <summary>
		/// These are the output names of group-by columns, not the source names in their
		/// expressions.
		/// </summary>
		public Set<string> GroupByColumnNames
		{
			get
			{
				Set<string> columnNames = new Set<string>();
				foreach (ProjectionColumn pc in m_projectionColumns)
				{
					if (pc.IsGroupBy)
					{
						columnNames.Add(pc.ColumnName);
					}
				}
				return columnNames;
			}
		}

		/// <summary>
		/// Map a key (calculated by the foreign Jalrelix source relational algebra parser)
		/// of upstream column names (non-projected name) to a key of downstream column names (projected names).
		/// </summary>
		public Set<string> MapKey(Set<string> key)
		{
			Set<string> result = new Set<string>();
			bool success = true;
			foreach (string columnName in key)
			{
				bool columnNamesFound = false;
				foreach (ProjectionColumn pc in ProjectionColumns)
				{
					Column keyColumn = pc.Expression as Column;
					if (keyColumn != null && keyColumn.ColumnName.Equals(columnName))
					{
						result.Add(pc.ColumnName);
						columnNamesFound = true;
					}
				}
				if (!columnNamesFound)
				{
					success = false;
					break;
				}
			}
			if (success)
			{
				return result;
			}
			else
			{
				return null;
			}
		}

		public override T Visit<T>(RowSetVisitor<T> rowSetVisitor)
		{
			return rowSetVisitor.Visit(this);
		}

		public override string ToString()
		{
			return ("projection " + m_projectionColumns.ToString(", ") + "\n" + ObjectMethods.SafeToString(m_source)).IndentNewLines();
		}

	}
}

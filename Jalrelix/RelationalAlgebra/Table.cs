/*
 * A base table in the row set tree: a name, its columns and its unique keys, with the first unique
 * key exposed as the primary key.
 */
using System;
using System.Data.Common;
using Jalrelix.Utility;
using System.Collections.Generic;

namespace Jalrelix.RelationalAlgebra
{
	[Serializable()]
	public class Table : RowSet
	{
		private string m_name;
		private List<TableColumn> m_columns = new List<TableColumn>();
		private List<Set<string>> m_uniqueKeys = new List<Set<string>>();
		private Set<string> m_primaryKey;

		public static IEnumerable<TableColumn> ColumnNamesToColumns(IEnumerable<string> columnNames)
		{
			List<TableColumn> columns = new List<TableColumn>();
			foreach (string columnName in columnNames)
			{
				columns.Add(new TableColumn(columnName));
			}
			return columns;
		}
		
		public Table(string name, IEnumerable<TableColumn> columns, IEnumerable<Set<string>> uniqueKeys)
		{
			m_name = name;
			// Columns are stored before the keys are checked, since the check collects names from
			// this table itself; a key naming an unknown column throws ArgumentException.
			m_columns.AddRange(columns);

			// With null uniqueKeys the table has no keys and PrimaryKey stays null.
			if (uniqueKeys != null)
			{
				foreach (Set<string> uniqueKey in uniqueKeys)
				{
					CheckColumnNames(this, uniqueKey);
				}
				m_uniqueKeys.AddRange(uniqueKeys);
				m_primaryKey = CollectionMethods.First(uniqueKeys, null);
			}
		}

		public string Name
		{
			get { return m_name; }
		}

		public IEnumerable<TableColumn> Columns
		{
			get { return m_columns; }
		}

		public IEnumerable<Set<string>> UniqueKeys
		{
			get { return m_uniqueKeys; }
		}

		public Set<string> PrimaryKey
		{
			get { return m_primaryKey; }
		}

		public override T Visit<T>(RowSetVisitor<T> rowSetVisitor)
		{
			return rowSetVisitor.Visit(this);
		}

		public override string ToString()
		{
			return "table " + m_name;
		}
	}
}

/*
 * Maps table prefixes to row sets and resolves column names through them: RowSetsFromColumnNames
 * finds the distinct row sets named by qualified column names, and PrefixesWithColumnNames finds
 * the prefixes whose row set has every given column.
 */
using System;
using System.Collections.Generic;
using Jalrelix.Utility;

namespace Jalrelix.RelationalAlgebra
{
	public class PrefixedRowSets
	{
		Dictionary<string, RowSet> m_prefixToRowSet = new Dictionary<string, RowSet>();

		public PrefixedRowSets(IEnumerable<PrefixedRowSet> prefixedRowSets)
		{
			foreach (PrefixedRowSet prefixedRowSet in prefixedRowSets)
			{
				// A repeated prefix overwrites the earlier entry, so the last one wins.
				m_prefixToRowSet[prefixedRowSet.Prefix] = prefixedRowSet.RowSet;
			}
		}

		public IEnumerable<RowSet> RowSetsFromColumnNames(IEnumerable<string> columnNames)
		{
			Set<RowSet> results = new Set<RowSet>();
			foreach (string columnName in columnNames)
			{
				IList<string> split = columnName.Split(PrefixedRowSet.TableColumnSeparator);
				// A name must split into exactly two parts on the separator; anything else, or a
				// prefix absent from the map, raises ArgumentException.
				if (split.Count != 2)
				{
					throw new ArgumentException("Column name '" + columnName + "' isn't of the form 'TableName" + PrefixedRowSet.TableColumnSeparator + "ColumnName'.", "idColumnNames");
				}
				string tablePrefix = split[0];

				RowSet rowSet = null;
				m_prefixToRowSet.TryGetValue(tablePrefix, out rowSet);
				if (rowSet == null)
				{
					throw new ArgumentException("Table name '" + tablePrefix + "' which is a part of column name '" + columnName + "' does not correspond to a known table prefix", "idColumnNames");
				}
				results.Add(rowSet);
			}
			return results;
		}

		public RowSet RowSet(string prefix)
		{
			return m_prefixToRowSet[prefix];
		}

		public IEnumerable<string> PrefixesWithColumnNames(IEnumerable<string> columnNames)
		{
			List<string> p = new List<string>();
			foreach (string prefix in m_prefixToRowSet.Keys)
			{
				Set<string> prefixColumnNames = new Set<string>();
				prefixColumnNames.AddRange(new ColumnNameCollector(m_prefixToRowSet[prefix]).Names);
				bool prefixHasColumns = true;
				foreach (string columnName in columnNames)
				{
					// Prefix and name are joined with nothing between them, so prefix P and name
					// Id are looked up as PId; an empty columnNames list lets every prefix
					// qualify.
					if (!prefixColumnNames.Contains(prefix + columnName))
					{
						prefixHasColumns = false;
						break;
					}
				}
				if (prefixHasColumns)
				{
					p.Add(prefix);
				}
			}
			return p;
		}
	}
}

/*
 * Computes, once at construction, the column names a rowset tree exposes by visiting its nodes:
 * tables supply their own columns, projections their output names, filters and order constraints
 * pass through to their source, and joins combine both sides. Names and Contains then read that
 * stored set.
 */
using System;
using System.Collections.Generic;
using Jalrelix.Utility;

namespace Jalrelix.RelationalAlgebra
{
    /// <summary>
    /// Collects column names for a rowset from the leaf nodes.
    /// </summary>
    public class ColumnNameCollector : RowSetVisitor<Set<string>>
    {
        private Set<string> m_columnNames;
        public ColumnNameCollector(RowSet rowSet)
        {
            m_columnNames = Visit(rowSet);
        }

        public IEnumerable<string> Names
        {
            get
            {
                return m_columnNames;
            }
        }

        public bool Contains(string columnName)
        {
            return m_columnNames.Contains(columnName);
        }

        public override Set<string> Visit(Table table)
        {
            Set<string> columnNames = new Set<string>();
            foreach (TableColumn column in table.Columns)
            {
                columnNames.Add(column.Name);
            }
            return columnNames;
        }

        public override Set<string> Visit(Filter filter)
        {
            return Visit(filter.Source);
        }

        public override Set<string> Visit(OrderConstraint orderConstraint)
        {
            return Visit(orderConstraint.Source);
        }

        public override Set<string> Visit(Join join)
        {
            // The right side's names are added into the set returned for the left; each visit
            // shown here builds a new set, so no table's data is changed.
            Set<string> columnNames = Visit(join.Left);
            columnNames.AddRange(Visit(join.Right));
            return columnNames;
        }

        /// <summary>
        /// The source is not visited, so columns the projection does not output are hidden; a
        /// Prefix projection turning a into T__a reports only T__a.
        /// </summary>
        public override Set<string> Visit(Projection projection)
        {
            Set<string> columnNames = new Set<string>();
            foreach (ProjectionColumn projectionColumn in projection.ProjectionColumns)
            {
                columnNames.Add(projectionColumn.ColumnName);
            }
            return columnNames;
        }
    }
}

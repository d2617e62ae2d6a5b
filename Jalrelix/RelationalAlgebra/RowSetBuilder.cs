using System;
using System.Collections.Generic;
using System.Collections;
using Jalrelix.Utility;

namespace Jalrelix.RelationalAlgebra
{
    /// <summary>
    /// Builds rowsets.
    /// </summary>
    public class RowSetBuilder
    {
        /// <summary>
        /// Create a rowset that contains the columns for the source rowset with each
        /// column name prefixed.
        /// </summary>
        /// <param name="rowSet">Source rowset.</param>
        /// <param name="prefix">Prefix to apply to columns in the source rowset.</param>
        /// <returns>Prefixed rowset</returns>
        public static RowSet Prefix(RowSet rowSet, string prefix)
        {
            List<ProjectionColumn> projectionColumns = new List<ProjectionColumn>();
            IEnumerable<string> columnNames = new ColumnNameCollector(rowSet).Names;
            foreach (string columnName in columnNames)
            {
                // Each output column is the prefixed name computed from the unprefixed source
                // column, with no grouping.
                projectionColumns.Add(new ProjectionColumn(prefix + columnName, new Column(columnName), false));
            }
            return new Projection(rowSet, projectionColumns);
        }

        /// <summary>
        /// Create an inner join of the left and right rowsets on equality of the
        /// given column names. If either rowset is null the other one is returned.
        /// </summary>
        /// <param name="left">Left rowset.</param>
        /// <param name="right">Right rowset.</param>
        /// <param name="columnNames">Columns to join on.</param>
        /// <returns>Joined rowset</returns>
        public static RowSet NaturalJoin(RowSet left, RowSet right, IEnumerable<string> columnNames)
        {
            // A null side returns the other side unchanged. Empty columnNames gives a join with a
            // null expression.
            if (left == null)
            {
                return right;
            }
            if (right == null)
            {
                return left;
            }

            Expression joinExpression = null;
            foreach (string columnName in columnNames)
            {
                joinExpression = ExpressionBuilder.CreateAnd(joinExpression, ExpressionBuilder.CreateJoinExpression(columnName));
            }

            return new Join(left, right, JoinTypeEnum.Inner, joinExpression);
        }

        /// <summary>
        /// Create a rowset from the expressions. First find out what columns are mentioned by the expressions.
        /// Then look at the join set to determine which rowsets have the required columns. Finally, perform
        /// all the joins to make a rowset that has all of the required columns.
        /// </summary>
        /// <param name="columnNames">Columns that must exist in the created rowset</param>
        /// <param name="joinSet">Permitted join definitions.</param>
        /// <param name="namedRowSets">Permitted input rowsets.</param>
        /// <returns></returns>
        public static RowSet RowSetFromExpressions(PrefixedRowSets namedRowSets, JoinSet joinSet, Expression filter, IEnumerable<Expression> expressions)
        {
            RowSet rowSet = RowSetFromExpressions(namedRowSets, joinSet, expressions);

            return CreateFilter(rowSet, filter);
        }

        /// <summary>
        /// Create a rowset from the expressions. First find out what columns are mentioned by the expressions.
        /// Then look at the join set to determine which rowsets have the required columns. Finally, perform
        /// all the joins to make a rowset that has all of the required columns.
        /// </summary>
        /// <param name="columnNames">Columns that must exist in the created rowset</param>
        /// <param name="joinSet">Permitted join definitions.</param>
        /// <param name="namedRowSets">Permitted input rowsets.</param>
        /// <returns></returns>
        public static RowSet RowSetFromExpressions(PrefixedRowSets namedRowSets, JoinSet joinSet, IEnumerable<Expression> expressions)
        {
            IEnumerable<string> columnNames = new ExpressionColumnNameCollector(expressions).ColumnNames;

            // With several rowsets, the first one is the start of the join search, so the
            // enumeration order of RowSetsFromColumnNames affects which join is found.
            IEnumerable<RowSet> queryRowSets = namedRowSets.RowSetsFromColumnNames(columnNames);
            int queryRowSetCount = CollectionMethods.Count(queryRowSets);
            if (queryRowSetCount == 0)
            {
                throw new ArgumentException("Cannot create rowset. No rows sets mentioned.");
            }

            RowSet rowSet = null;
            if (queryRowSetCount == 1)
            {
                rowSet = CollectionMethods.TheOne(queryRowSets);
            }
            else
            {
                rowSet = joinSet.FindShortestJoin(CollectionMethods.First(queryRowSets), queryRowSets);
            }

            if (rowSet == null)
            {
                throw new ApplicationException("Cannot create a row set from the column names");
            }

            return rowSet;
        }

        public static RowSet CreateFilter(RowSet source, Expression filter)
        {
            if (filter == null)
            {
                return source;
            }
            Constant constant = filter as Constant;
            // Only the literal constant true is dropped. A false constant still produces a filter.
            if (constant != null && constant.Value.Equals(true))
            {
                // constants that are true do nothing.
                return source;
            }
            return new Filter(source, filter);
        }
    }
}

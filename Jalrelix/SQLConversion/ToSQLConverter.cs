/*
 * Turns a relational-algebra row set into one SQL SELECT string plus the parameters its constants
 * need. The constructor visits the tree from the root, and each Visit builds its children first.
 * Each Visit returns an SQLStatement whose clauses are still separate strings. A parent either
 * merges its own work into those clauses or, where merging would change the meaning, first wraps
 * the child as a derived table with a fresh alias through WrapStmt. ColumnMapper rewrites the
 * parent's expressions against the child's selects, and the expression converter renders them into
 * m_sqlParams, which it shares with this class. The result is wrapped once more, ordered by the
 * grouping columns and rendered to text, and subclasses choose the expression dialect and may
 * override how clauses are rendered.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Jalrelix.RelationalAlgebra;
using Jalrelix.Utility;

namespace Jalrelix.SQLConversion {
    /// <summary>
    /// All work happens in the constructor, and SQL and SQLParams only read what it stored, so each
    /// instance converts one row set.
    /// </summary>
    public abstract class ToSQLConverter : RowSetVisitor<SQLStatement> {
        /// <summary>
        /// Receives the parameters created for non-numeric constants, and is handed to the
        /// expression converter so both use the same list.
        /// </summary>
        private SQLParams m_sqlParams = new SQLParams();
        protected ToSQLExpressionConverter m_toSQLExpressionConverter;
        private string m_sql = null;
        /// <summary>
        /// Incremented before each alias is made, so aliases run t1, t2, and so on, and are unique
        /// within one conversion.
        /// </summary>
        private int m_aliasCounter = 0;

        /// <summary>
        /// Called from the base constructor before any derived constructor body has run, so an
        /// implementation can rely only on its argument.
        /// </summary>
        protected abstract ToSQLExpressionConverter CreateToSQLExpressionConverter(SQLParams sqlParams);

        public ToSQLConverter(RowSet rowSet, IEnumerable<string> groupings) {
            m_toSQLExpressionConverter = CreateToSQLExpressionConverter(m_sqlParams);
            SQLStatement sqlStatement = Visit(rowSet);
            // Wrapping gives a statement whose selects are plain quoted column names, so the ORDER
            // BY below can name them directly, whatever expressions produced them.
            SQLStatement groupingStatement = WrapStmt(sqlStatement);
            List<OrderByItem> orderByItems = new List<OrderByItem>();
           
            // Each grouping becomes an ascending sort key, and an empty sequence leaves no ORDER
            // BY.
            foreach (string grouping in groupings) {
               orderByItems.Add(new OrderByItem(Quote(grouping), OrderDirectionEnum.Ascending));
            }
            
            // Rebuilt with every other clause carried over, because only the order list changes.
            groupingStatement = new SQLStatement(groupingStatement.IsDistinct, groupingStatement.MinRank, groupingStatement.MaxRank, groupingStatement.Selects, groupingStatement.FromClause, groupingStatement.WhereClause, groupingStatement.GroupByClause, groupingStatement.HavingClause, orderByItems);


            // The text is rendered once here and only read afterwards.
            m_sql = SqlStatementToSQLString(groupingStatement);
        }

        public string SQL {
            get { return m_sql; }
        }

        public SQLParams SQLParams {
            get { return m_sqlParams; }
        }

        public override SQLStatement Visit(Table table) {
            // Each table reference gets its own alias, so a table visited twice, as in the
            // order-constraint subquery, stays distinguishable.
            string tableAlias = CreateTableAlias();
            string fromClause = Quote(table.Name) + " AS " + Quote(tableAlias);
            Selects selects = new Selects();
            foreach (TableColumn column in table.Columns) {
                // Each column is selected through the alias: for alias t1 and column Price the
                // output is [t1].[Price] as [Price].
                selects.Add(StraightSelect(tableAlias, column.Name));
            }
            // MinRank 0 with MaxRank int.MaxValue means unranked, so no TOP is emitted.
            return new SQLStatement(false, 0, int.MaxValue, selects, fromClause, null, null, null, null);
        }

        public override SQLStatement Visit(Filter filter) {
            SQLStatement sqlStatement = Visit(filter.Source);
            // An order-constrained or grouped source is wrapped, so the filter applies to its
            // output rows instead of being merged into its own clauses.
            if (sqlStatement.IsOrderConstrained || sqlStatement.GroupByClause != null)
                sqlStatement = WrapStmt(sqlStatement);

            // Column references in the condition are replaced by the source's select expressions,
            // so the condition can go straight into the source's own WHERE.
            Expression sqlExpressionPassdown = new ColumnMapper(sqlStatement.Selects, null).Map(filter.Expression);
            string sqlFilter = m_toSQLExpressionConverter.ConvertToSQL(sqlExpressionPassdown);
            return AddFilter(sqlStatement, sqlFilter);
        }

        /// <summary>
        /// Keeps only the rows whose rank within their partition lies between MinRank and MaxRank,
        /// by adding a correlated EXISTS condition to the source statement.
        /// </summary>
        public override SQLStatement Visit(OrderConstraint orderConstraint) {
            SQLStatement sqlStatement = Visit(orderConstraint.Source);
            if (sqlStatement.IsOrderConstrained || sqlStatement.GroupByClause != null)
                sqlStatement = WrapStmt(sqlStatement);

            // Full set of rows.
            SQLStatement null_base = Visit(orderConstraint.Source);
            // A second, separate copy of the source is visited, so the subquery gets its own
            // aliases, distinct from those of the outer statement.
            if (null_base.IsOrderConstrained || null_base.GroupByClause != null)
                null_base = WrapStmt(null_base);
            // Maps order-by and partition expressions onto the inner copy's columns.
            ColumnMapper null_baseColumnMapper = new ColumnMapper(null_base.Selects, null);
            List<OrderByItem> orderBy = new List<OrderByItem>();
            foreach (OrderByExpression orderByExpression in orderConstraint.OrderByExpressions) {
                Expression sqlExpression_parameterbase = null_baseColumnMapper.Map(orderByExpression.Expression);
                string expressionString_parameterbase = m_toSQLExpressionConverter.ConvertToSQL(sqlExpression_parameterbase);
                orderBy.Add(new OrderByItem(expressionString_parameterbase, orderByExpression.OrderDirection));
            }
            // Bound the set of rows at maxRank.
            null_base = new SQLStatement(false, 0, orderConstraint.MaxRank, null_base.Selects, null_base.FromClause, null_base.WhereClause, null_base.GroupByClause, null_base.HavingClause, orderBy);
            // Maps expressions onto the outer statement's columns, and is used on the outer side
            // of every correlation condition.
            ColumnMapper columnMapper_partition_null_base = new ColumnMapper(sqlStatement.Selects, null);
            Expression partitionSQLExpression = null;
            foreach (Expression partitionExpression in orderConstraint.PartitionExpressions) {
                // Partition expressions must match between the outer and inner rows, so the TOP
                // counts rows per partition; with no partitions the rank is global and no filter
                // is added.
                partitionSQLExpression = ExpressionBuilder.CreateAnd(partitionSQLExpression,
                    new Operator(OperatorEnum.EqualTo, columnMapper_partition_null_base.Map(partitionExpression), null_baseColumnMapper.Map(partitionExpression)));
            }
            if (partitionSQLExpression != null)
                null_base = AddFilter(null_base, m_toSQLExpressionConverter.ConvertToSQL(partitionSQLExpression));

            // subset of rows
            if (orderConstraint.MinRank != 0) {
                // When MinRank is above zero, the first MaxRank+1 rows are wrapped and the last
                // MaxRank-MinRank+1 of them are taken by reversing the order. For example, MinRank
                // 2 and MaxRank 4 keep TOP 5, then TOP 3 of those reversed, which are ranks 2 to
                // 4.
                SQLStatement null_exact = WrapStmt(null_base);
                // Reverse to pick the end
                orderBy = new List<OrderByItem>();
                null_baseColumnMapper = new ColumnMapper(null_exact.Selects, null);
                foreach (OrderByExpression orderByExpression in orderConstraint.OrderByExpressions) {
                    Expression sqlExpression_parameter = null_baseColumnMapper.Map(orderByExpression.Expression);
                    string expressionString_parameter = m_toSQLExpressionConverter.ConvertToSQL(sqlExpression_parameter);
                    orderBy.Add(new OrderByItem(expressionString_parameter,
                        orderByExpression.OrderDirection == OrderDirectionEnum.Ascending ? OrderDirectionEnum.Descending : OrderDirectionEnum.Ascending));
                }
                // MinRank is set to 0 here because AppendTop throws for any other value.
                null_exact = new SQLStatement(false, 0, orderConstraint.MaxRank - orderConstraint.MinRank, null_exact.Selects, null_exact.FromClause, null, null, null, orderBy);
                partitionSQLExpression = null;
                // The partition condition is built again, now against null_exact's columns, so
                // that it names the wrapper's alias.
                foreach (Expression partitionExpression in orderConstraint.PartitionExpressions) {
                    partitionSQLExpression = ExpressionBuilder.CreateAnd(partitionSQLExpression,
                        new Operator(OperatorEnum.EqualTo, columnMapper_partition_null_base.Map(partitionExpression), null_baseColumnMapper.Map(partitionExpression)));
                }
                if (partitionSQLExpression != null)
                    null_exact = AddFilter(null_exact, m_toSQLExpressionConverter.ConvertToSQL(partitionSQLExpression));

                null_base = null_exact;
            }
            // Now add join condition 
            SQLStatement baserow = WrapStmt(null_base);
            // An outer row qualifies when some selected inner row has equal order-by values, where
            // two NULLs count as equal because NULL = NULL is not true in SQL.
            ColumnMapper baserowColumnMapper = new ColumnMapper(baserow.Selects, null);
            Expression sqlExpressionOrderBy = null;

            foreach (OrderByExpression orderByExpression in orderConstraint.OrderByExpressions) {
                sqlExpressionOrderBy = ExpressionBuilder.CreateAnd(sqlExpressionOrderBy,
                       new Operator(OperatorEnum.Or,
                         new Operator(OperatorEnum.EqualTo, columnMapper_partition_null_base.Map(orderByExpression.Expression),
                                baserowColumnMapper.Map(orderByExpression.Expression)),
                         new Operator(OperatorEnum.And, new Operator(OperatorEnum.IsNull, columnMapper_partition_null_base.Map(orderByExpression.Expression)), new Operator(OperatorEnum.IsNull, baserowColumnMapper.Map(orderByExpression.Expression)))
                       ));
            }
            if (sqlExpressionOrderBy != null)
                baserow = AddFilter(baserow, m_toSQLExpressionConverter.ConvertToSQL(sqlExpressionOrderBy));

            // The whole subquery becomes a single condition on the outer statement.
            string filter = "EXISTS (" 
                + StringMethods.IndentNewLines(SqlStatementToSQLString(baserow))
                +")";
            return AddFilter(sqlStatement, filter);
        }

        /// <summary>
        /// The join is rendered as one parenthesised FROM clause, so each side has to be
        /// expressible by its FROM and WHERE text alone.
        /// </summary>
        public override SQLStatement Visit(Join join) {
            SQLStatement leftStatement = Visit(join.Left);
            SQLStatement rightStatement = Visit(join.Right);
            JoinTypeEnum joinType = join.JoinType;
            Expression joinExpression = join.Expression;

            string joinTypeSQL = null;
            switch (joinType) {
            case JoinTypeEnum.Inner:
                joinTypeSQL = "INNER JOIN";
                break;
            case JoinTypeEnum.Left:
                joinTypeSQL = "LEFT OUTER JOIN";
                break;
            default:
                throw new SQLConversionException("Unknown join type");
            }

            // A side that is ranked, distinct, grouped or has no FROM cannot be expressed by its
            // FROM text, so it is wrapped as a derived table.
            if (leftStatement.IsOrderConstrained || leftStatement.IsDistinct || leftStatement.GroupByClause != null || leftStatement.FromClause == null)
                leftStatement = WrapStmt(leftStatement);
            if (rightStatement.IsOrderConstrained || rightStatement.IsDistinct || rightStatement.GroupByClause != null || rightStatement.FromClause == null)
                rightStatement = WrapStmt(rightStatement);

            // Columns in the join condition tagged RightTable resolve against the right side's
            // selects, and all others against the left side's.
            string joinOnSQL = m_toSQLExpressionConverter.ConvertToSQL(new ColumnMapper(leftStatement.Selects, rightStatement.Selects).Map(joinExpression));
            Selects joinColumns = ComputeJoinColumns(leftStatement.Selects, rightStatement.Selects);
            // Both sides' orderings are kept, with the left side's keys first.
            List<OrderByItem> orderCombined = new List<OrderByItem>();
            orderCombined.AddRange(leftStatement.OrderByClause);
            orderCombined.AddRange(rightStatement.OrderByClause);
            // For a LEFT join, the right side's WHERE moves into the ON clause, so it limits the
            // matches without removing left rows that have none; for an INNER join, both WHEREs go
            // into the outer WHERE.
            SQLStatement ret = new SQLStatement(false, 0, int.MaxValue, joinColumns, "(" + leftStatement.FromClause + "\n" + joinTypeSQL + " " + rightStatement.FromClause + "\nON " + (joinType == JoinTypeEnum.Left ? AddConditions(joinOnSQL, rightStatement.WhereClause) : joinOnSQL) + ")",
                  AddConditions(leftStatement.WhereClause, joinType == JoinTypeEnum.Left ? null : rightStatement.WhereClause), null, null, orderCombined);
            return ret;
        }

        /// <summary>
        /// Left columns come first, and a right column whose name already exists is dropped, so the
        /// left side wins on a name clash.
        /// </summary>
        private Selects ComputeJoinColumns(Selects leftColumns, Selects rightColumns) {
            Selects joinColumns = leftColumns.Copy();
            foreach (Select rightColumn in rightColumns) {
                if (joinColumns.FindColumnName(rightColumn.ColumnName) == null)
                    joinColumns.Add(rightColumn);
            }
            return joinColumns;
        }

        public override SQLStatement Visit(Projection projection) {
            SQLStatement sqlStatement = null;
            // A projection without a source yields a SELECT of its expressions with no FROM.
            if (projection.Source != null) {
                sqlStatement = Visit(projection.Source);
                if (sqlStatement.IsDistinct || sqlStatement.IsOrderConstrained || sqlStatement.GroupByClause != null || sqlStatement.IsOrderConstrained)
                    sqlStatement = WrapStmt(sqlStatement);
            } else {
                sqlStatement = null;
            }

            Selects selects = new Selects();
            string groupingExpressionString = null;
            bool useSubquery = false;
            foreach (ProjectionColumn projectionColumn in projection.ProjectionColumns) {
                // Inlines the source's column expressions, so the projection reads directly from
                // the source's FROM without another level of nesting.
                Expression sqlExpression = new ColumnMapper(sqlStatement == null ? null : sqlStatement.Selects, null).Map(projectionColumn.Expression);
                string sqlString = m_toSQLExpressionConverter.ConvertToSQL(sqlExpression);
                selects.Add(new Select(projectionColumn.ColumnName, sqlString, sqlExpression));
                if (projectionColumn.IsGroupBy) {
                    // Constant group-by expressions are left out of GROUP BY; if none remain,
                    // groupingExpressionString stays null and no GROUP BY is written.
                    if (!new Constancy(sqlExpression).Result) {
                        groupingExpressionString = AddCommaSeparatedClause(groupingExpressionString, sqlString);
                    }
                }
                // An aggregate anywhere in the projection causes the statement to be wrapped, so
                // later operators see its results as plain columns.
                useSubquery |= (new AggregateChecker().ContainsAggregates(projectionColumn.Expression));
            }

            SQLStatement projectionStatement = new SQLStatement(false, 0, int.MaxValue, selects,
              sqlStatement == null ? null : sqlStatement.FromClause,
              sqlStatement == null ? null : sqlStatement.WhereClause, groupingExpressionString, null, null);
            return useSubquery ? WrapStmt(projectionStatement) : projectionStatement;
        }


        /// <summary>
        /// Turns a statement into a derived table under a new alias, with selects that are just
        /// [alias].[column] for each of its output columns; the result has no WHERE, grouping or
        /// order, so callers can add to it freely.
        /// </summary>
        protected SQLStatement WrapStmt(SQLStatement sqlStatement) {
            string tableAlias = CreateTableAlias();
            return new SQLStatement(
              false, 0, int.MaxValue,
              StraightSelects(sqlStatement.Selects, tableAlias),
            "(" + SqlStatementToSQLString(sqlStatement) + ") AS " + Quote(tableAlias) + " ",
              null, null, null, null);
        }

        private string CreateTableAlias() {
            m_aliasCounter++;
            return CurrentTableAlias();
        }

        private string CurrentTableAlias() {
            return "t" + m_aliasCounter;
        }

        /// <summary>
        /// Returns a new statement with the other fields carried over; for an ungrouped statement
        /// the filter is ANDed onto the WHERE clause.
        /// </summary>
        protected SQLStatement AddFilter(SQLStatement sqlStatement, string filterString) {
            return new SQLStatement(sqlStatement.IsDistinct, sqlStatement.MinRank, sqlStatement.MaxRank, sqlStatement.Selects, sqlStatement.FromClause,
                sqlStatement.GroupByClause == null ? AddConditions(sqlStatement.WhereClause, filterString) : sqlStatement.WhereClause,
                sqlStatement.GroupByClause, sqlStatement.GroupByClause == null ? null : AddConditions(sqlStatement.GroupByClause, filterString),
                sqlStatement.OrderByClause);
        }

        /// <summary>
        /// Either side may be null: a and b give "(a) AND (b)", while null and b give b.
        /// </summary>
        protected string AddConditions(string clause1, string clause2) {
            if (clause1 == null)
                return clause2;
            if (clause2 == null)
                return clause1;
            return "(" + clause1 + ") AND (" + clause2 + ")";
        }

        /// <summary>
        /// Either side may be null: a and b give "a, b".
        /// </summary>
        protected string AddCommaSeparatedClause(string clause1, string clause2) {
            if (clause1 == null)
                return clause2;
            if (clause2 == null)
                return clause1;
            return clause1 + ", " + clause2;
        }

        private Selects StraightSelects(Selects selects, string tableAlias) {
            Selects newSelects = new Selects();
            foreach (Select select in selects) {
                newSelects.Add(StraightSelect(tableAlias, select.ColumnName));
            }
            return newSelects;
        }

        private Select StraightSelect(string tableAlias, string columnName) {
            // Note that we are now putting the table alias on which creates slightly more 
            // verbose sql, but is safer given the code.
            return new Select(columnName, Quote(tableAlias) + "." + Quote(columnName), new Column(tableAlias, columnName));
        }

        protected string Quote(string identifier) {
            return m_toSQLExpressionConverter.Quote(identifier);
        }

        /// <summary>
        /// Clauses are appended in SQL order, and each Append step writes nothing when its part is
        /// absent.
        /// </summary>
        protected virtual string SqlStatementToSQLString(SQLStatement sqlStatement) {
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            AppendDistinct(sqlStatement, sb);
            AppendTop(sqlStatement, sb);
            AppendSelects(sqlStatement, sb);
            AppendFromClause(sqlStatement, sb);
            AppendWhereClause(sqlStatement, sb);
            AppendGroupByClause(sqlStatement, sb);
            AppendHavingClause(sqlStatement, sb);
            AppendOrderByClause(sqlStatement, sb);
            AppendLimitClause(sqlStatement, sb);
            sb.Append("\n");
            return sb.ToString();
        }

        protected virtual void AppendDistinct(SQLStatement sqlStatement, StringBuilder sb) {
            if (sqlStatement.IsDistinct)
                sb.Append("DISTINCT ");
        }

        /// <summary>
        /// MaxRank is an inclusive rank counted from zero, so MaxRank 4 emits TOP 5; int.MaxValue
        /// means no limit.
        /// </summary>
        protected virtual void AppendTop(SQLStatement sqlStatement, StringBuilder sb) {
            if (sqlStatement.MaxRank != int.MaxValue) {
                sb.Append("TOP ");
                sb.Append((sqlStatement.MaxRank + 1));
                sb.Append(" ");
            }
            if (sqlStatement.MinRank != 0) {
                throw new ArgumentException("Min rank limit is not supported for SQL statements.");
            }
        }

        private void AppendSelects(SQLStatement sqlStatement, StringBuilder sb) {
            // An empty select list would not be valid SQL, so a single placeholder column is
            // written instead.
            if (sqlStatement.Selects == null || sqlStatement.Selects.Count == 0) {
                sb.Append("1 AS x");
                return;
            }
            string sep = "";
            foreach (Select select in sqlStatement.Selects) {
                sb.Append(sep);
                sep = ", ";
                // The expression is written only when it differs from the bare column name; either
                // way, the output column carries the quoted name.
                if (select.SQL != null && select.SQL != select.ColumnName) {
                    sb.Append(select.SQL);
                    sb.Append(" as ");
                }
                sb.Append(m_toSQLExpressionConverter.Quote(select.ColumnName));
            }
        }

        protected virtual void AppendFromClause(SQLStatement sqlStatement, StringBuilder sb) {
            if (sqlStatement.FromClause != null) {
                sb.Append("\nFROM ");
                // Multi-line clauses such as nested subqueries are indented by IndentNewLines
                // before being appended.
                sb.Append(StringMethods.IndentNewLines(sqlStatement.FromClause));
            }
        }

        protected virtual void AppendWhereClause(SQLStatement sqlStatement, StringBuilder sb) {
            if (sqlStatement.WhereClause != null) {
                sb.Append("\nWHERE ");
                sb.Append(StringMethods.IndentNewLines(sqlStatement.WhereClause));
            }
        }

        protected virtual void AppendGroupByClause(SQLStatement sqlStatement, StringBuilder sb) {
            if (sqlStatement.GroupByClause != null) {
                sb.Append("\nGROUP BY ");
                sb.Append(StringMethods.IndentNewLines(sqlStatement.GroupByClause));
            }
        }

        protected virtual void AppendHavingClause(SQLStatement sqlStatement, StringBuilder sb) {
            if (sqlStatement.HavingClause != null) {
                sb.Append("\nHAVING ");
                sb.Append(StringMethods.IndentNewLines(sqlStatement.HavingClause));
            }
        }

        protected virtual void AppendOrderByClause(SQLStatement sqlStatement, StringBuilder sb) {
            // Each item's expression string is written as given, followed by ASC or DESC.
            if (!CollectionMethods.IsEmpty(sqlStatement.OrderByClause)) {
                sb.Append("\nORDER BY ");
                string sep = "";
                foreach (OrderByItem orderByItem in sqlStatement.OrderByClause) {
                    sb.Append(sep);
                    sep = ", ";
                    sb.Append(orderByItem.ExpressionString);
                    sb.Append(" ");
                    sb.Append(orderByItem.OrderDirection == OrderDirectionEnum.Ascending ? "ASC" : "DESC");
                }
            }
        }

        /// <summary>
        /// Writes nothing here; a subclass can override it to add a trailing row-limit clause.
        /// </summary>
        protected virtual void AppendLimitClause(SQLStatement sqlStatement, StringBuilder sb) {
        }

        /// <summary>
        /// Returns the same text as SQL.
        /// </summary>
        public object SQLWithGrouping(object p) {
            return m_sql;
        }
    }
}

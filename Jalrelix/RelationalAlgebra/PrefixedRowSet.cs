using System;
using System.Collections.Generic;
using Jalrelix.Utility;

namespace Jalrelix.RelationalAlgebra
{
    /// <summary>
    /// Applies a prefix to the column names of the referenced rowset. Used prevent column name 
    /// collisions for rowsets.
    /// </summary>
    public class PrefixedRowSet
    {
        private string m_prefix;
        private RowSet m_rowSet;

        /// <summary>
        /// Shared by every instance. RowSetBuilder.Prefix inserts it between the prefix and each
        /// column name, so prefix "A" turns column "id" into "A__id".
        /// </summary>
        private static string m_tableColumnSeparator = "__";

        public static string TableColumnSeparator
        {
            get { return PrefixedRowSet.m_tableColumnSeparator; }
        }

        /// <summary>
        /// Builds the instance, adds it to the caller's list and returns it, so the caller can keep
        /// a handle while the list grows.
        /// </summary>
        public static PrefixedRowSet AddNew(List<PrefixedRowSet> prefixedRowSets, string prefix, string tableName, int numberOfColumnsToUniqueKey, params string[] columnNames)
        {
            PrefixedRowSet prefixedRowSet = new PrefixedRowSet(prefix, tableName, numberOfColumnsToUniqueKey, columnNames);
            prefixedRowSets.Add(prefixedRowSet);
            return prefixedRowSet;
        }

        public PrefixedRowSet(string prefix, string tableName, int numberOfColumnsToUniqueKey, IList<string> columnNames)
            : this(prefix, CreateTable(tableName, numberOfColumnsToUniqueKey, columnNames))
        {
        }

        /// <summary>
        /// The first numberOfColumnsToUniqueKey entries of columnNames form the single unique key.
        /// A count larger than the list throws; zero still adds an empty key, and an empty set is a
        /// subset of any column list.
        /// </summary>
        private static Table CreateTable(string tableName, int numberOfColumnsToUniqueKey, IList<string> columnNames)
        {
            Set<Set<string>> uniqueKeys = new Set<Set<string>>();
            Set<string> uniqueKey = new Set<string>();
            for (int i = 0; i < numberOfColumnsToUniqueKey; i++)
            {
                uniqueKey.Add(columnNames[i]);
            }
            uniqueKeys.Add(uniqueKey);
            Table table = new Table(tableName, Table.ColumnNamesToColumns(columnNames), uniqueKeys);
            return table;
        }

        /// <summary>
        /// Each entry of uniqueKeyStrings is split by StringMethods.SplitNames into one composite
        /// key. A null sequence gives a table with no unique keys.
        /// </summary>
        private static Table CreateTable(string tableName, IEnumerable<string> uniqueKeyStrings, string[] columnNames)
        {
            Set<Set<string>> uniqueKeys = new Set<Set<string>>();
            if (uniqueKeyStrings != null)
            {
                foreach (string uniqueKeyString in uniqueKeyStrings)
                {
                    Set<string> uniqueKey = new Set<string>();
                    uniqueKey.AddRange(StringMethods.SplitNames(uniqueKeyString));
                    uniqueKeys.Add(uniqueKey);
                }
            }
            Table table = new Table(tableName, Table.ColumnNamesToColumns(columnNames), uniqueKeys);
            return table;
        }

        /// <summary>
        /// Create a prefixed rowset with the given prefix.
        /// </summary>
        /// <param name="rowSet"></param>
        /// <param name="prefix"></param>
        public PrefixedRowSet(string prefix, RowSet rowSet)
        {
            // The separator is appended here, so callers pass the bare prefix. The rowset stored
            // is a projection over the source, not the source itself.
            m_rowSet = RowSetBuilder.Prefix(rowSet, prefix + m_tableColumnSeparator);
            m_prefix = prefix;
        }

        public string Prefix
        {
            get
            {
                return m_prefix;
            }
        }
        
        /// <summary>
        /// This is the rowset of the input to the constructor with all
        /// column names prefixed according to the specified prefix.
        /// </summary>
        public RowSet RowSet
        {
            get
            {
                return m_rowSet;
            }
        }
    }

    /// <summary>
    /// This optimizes the join order based on available unique keys. It works by looking
    /// at a 5 level deep subtree of a join to see if one of the joins is flat enough that
    /// it can be factored out.
    /// <para>
    /// The first thing to do is to identify the unique keys for all the rowsets
    /// that are part of the join. Withought this step it is impossible to determine
    /// if it is safe to factor the joins.
    /// </para>
    /// <para>
    /// Then the joins are looked at for being factorable. If, for example, there is
    /// a join between, A, B and B is joining to a unique key then A and B should
    /// be factored out of the join and A should be left joined to B.
    /// (Left(A) Inner(B)) --> (B Inner(A))
    /// </para> 
    /// <para>
    /// The factoring is always bounded by unique key joins, because those joins can
    /// be re-ordered without changing the size of the result set. 
    /// </para>
    /// </summary>
    public class JoinOptimizer : RowSetMapper
    {
        public JoinOptimizer()
        {
        }

        public RowSet Optimize(RowSet rowSet)
        {
            return Visit(rowSet);
        }

        /// <summary>
        /// Each join visited starts with an empty parents set, so the parents checks in
        /// OptimizeJoin only see what the recursive calls pass down.
        /// </summary>
        public override RowSet Visit(Join join)
        {
            return OptimizeJoin(join, new Set<RowSet>());
        }

        /// <summary>
        /// Optimize the joins. This is done by identifying bushy joins that 
        /// contain a unique key as a child of the join. Then the bough of 
        /// the tree below the unique key join is used as a unit for extricating
        /// those items from the joins if possible.
        /// </summary>
        /// <returns></returns>
        private RowSet OptimizeJoin(RowSet rowSet, Set<RowSet> parents)
        {
            // Only inner joins whose expression is a pure conjunction of LeftTable.x =
            // RightTable.x equalities are rewritten. Any other node is returned unchanged, so
            // outer-join semantics are kept.
            Join join = rowSet as Join;
            if (join == null)
            {
                // not a join, cannot do this
                return rowSet;
            }
            if (join.JoinType != JoinTypeEnum.Inner)
            {
                // outer joins cannot be re-ordered, at least this algorithm does
                // not have the logic for reordering outer joins.
                return rowSet;
            }
            if (!IsNaturalJoinExpression(join.Expression))
            {
                // not a natural join, cannot do this
                return rowSet;
            }

            UniqueKeyCollector collector = new UniqueKeyCollector();
            // The left side is matched on a unique key, so each right row meets at most one left
            // row. If the left is already present in parents or under the right branch, this join
            // is dropped and only the right branch is kept.
            if (collector.IsJoiningToUniqueKeyOnLeft(join))
            {
                if (join.JoinType == JoinTypeEnum.Inner && parents.Contains(join.Left))
                {
                    // if this join is joining towards the left, and the parents
                    // contain this dimension join, then we should optimize by
                    // joining with table on the right instead.
                    return OptimizeJoin(join.Right, parents);
                }

                // children always contains join.Right itself, so a right branch equal to join.Left
                // also collapses here.
                Set<RowSet> children = CollectJoinChildren(join.Right);
                if (join.JoinType == JoinTypeEnum.Inner && children.Contains(join.Left))
                {
                    // inner join that contains this dimension. Pull it out and the
                    // two dimensions can be joined at another level.
                    return OptimizeJoin(join.Right, parents);
                }
            }

            // This mirrors the left case. When the right side is matched on its unique key and
            // already appears elsewhere, only the left branch is kept.
            if (collector.IsJoiningToUniqueKeyOnRight(join))
            {
                if (join.JoinType == JoinTypeEnum.Inner && parents.Contains(join.Right))
                {
                    // if this join is joining towards the right, and the parents
                    // contain this dimension join, then we should optimize by
                    // joining with table on the left instead.
                    return OptimizeJoin(join.Left, parents);
                }

                Set<RowSet> children = CollectJoinChildren(join.Left);
                if (join.JoinType == JoinTypeEnum.Inner && children.Contains(join.Right))
                {
                    // inner join that contains this dimension. Pull it out and the
                    // two dimensions can be joined at another level.
                    return OptimizeJoin(join.Left, parents);
                }
            }

            // We cannot optimize any stowed away bought joins because
            // PopulateJoinedRowSet does not join on existing columns.
            // for example:
            //                 join
            //                /    \ 
            //             join    B(b,c,d)
            //             /  \ 
            //            A   join
            //                /  \ 
            //               C    D
            // A: (A, b, c)
            // C: (b, d, e)
            // D: (b, f, g)
            //
            // the result columns (when using prefix matching) are:
            //  (A, b, c)
            //  (b, d, e)
            //  (b, f, g, C_d, C_e)
            //
            // and c is definetly joinable to d, it may and it may not
            // be where or what the join algorithm expects.

            return new Join(Visit(join.Left), Visit(join.Right), join.JoinType, join.Expression);
        }

        /// <summary>
        /// Returns true only for an equality between two columns with the same name, LeftTable on
        /// the left and RightTable on the right, or for an And whose arguments all pass this test.
        /// Or, other operators and constants return false.
        /// </summary>
        private bool IsNaturalJoinExpression(Expression expression)
        {
            Operator op = expression as Operator;
            if (op == null)
            {
                // not operator
                return false;
            }

            List<Expression> exprs = new List<Expression>();
            exprs.AddRange(op.Args);
            if (op.Op == OperatorEnum.EqualTo)
            {
                // can we join between on left or right
                if (exprs.Count != 2)
                {
                    // single mention or 3+ are mentioned
                    return false;
                }

                Column column1 = exprs[0] as Column;
                if (column1 == null)
                {
                    // not a column
                    return false;
                }
                Column column2 = exprs[1] as Column;
                if (column2 == null)
                {
                    // not a column
                    return false;
                }
                // The argument order matters: RightTable.x = LeftTable.x is rejected.
                if (column1.TableName != "LeftTable")
                {
                    return false;
                }
                if (column2.TableName != "RightTable")
                {
                    return false;
                }
                if (!column1.ColumnName.Equals(column2.ColumnName))
                {
                    return false;
                }

                return true;
            }
            else if (op.Op == OperatorEnum.And)
            {
                // An And with no arguments is vacuously natural.
                foreach (Expression exp in exprs)
                {
                    if (!IsNaturalJoinExpression(exp))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the rowset plus, recursively, every branch reached through natural inner joins
        /// on a unique key. Descent stops at outer joins, non-natural expressions and non-joins.
        /// </summary>
        private Set<RowSet> CollectJoinChildren(RowSet rowSet)
        {
            Set<RowSet> children = new Set<RowSet>();
            children.Add(rowSet);

            Join join = rowSet as Join;
            if (join == null)
            {
                return children;
            }
            if (join.JoinType != JoinTypeEnum.Inner)
            {
                return children;
            }
            if (!IsNaturalJoinExpression(join.Expression))
            {
                return children;
            }

            UniqueKeyCollector collector = new UniqueKeyCollector();
            if (collector.IsJoiningToUniqueKeyOnLeft(join))
            {
                children.AddRange(CollectJoinChildren(join.Left));
            }
            if (collector.IsJoiningToUniqueKeyOnRight(join))
            {
                children.AddRange(CollectJoinChildren(join.Right));
            }

            return children;
        }
    }

    /// <summary>
    /// Collects unique keys for each rowset based on the column names at the leaf nodes
    /// of the rowset tree.
    /// </summary>
    public class UniqueKeyCollector : RowSetVisitor<IEnumerable<Set<string>>>
    {
        public IEnumerable<Set<string>> CollectUniqueKeys(RowSet rowSet)
        {
            return Visit(rowSet);
        }

        /// <summary>
        /// Null children, such as the empty side of a join, contribute no keys rather than
        /// throwing.
        /// </summary>
        protected override IEnumerable<Set<string>> Visit(RowSet rowSet)
        {
            if (rowSet == null)
            {
                return new List<Set<string>>();
            }
            return base.Visit(rowSet);
        }

        public override IEnumerable<Set<string>> Visit(Filter filter)
        {
            return Visit(filter.Source);
        }

        public override IEnumerable<Set<string>> Visit(OrderConstraint orderConstraint)
        {
            return Visit(orderConstraint.Source);
        }

        /// <summary>
        /// The group-by columns together form a key because each group yields one row. Source keys
        /// are kept only if MapKey can carry them through the projected names.
        /// </summary>
        public override IEnumerable<Set<string>> Visit(Projection projection)
        {
            // you can add the grouping as a unique key
            Set<Set<string>> uniqueKeys = new Set<Set<string>>();
            Set<string> groupingKey = new Set<string>();
            foreach (ProjectionColumn projectionColumn in projection.ProjectionColumns)
            {
                if (projectionColumn.IsGroupBy)
                {
                    groupingKey.Add(projectionColumn.ColumnName);
                }
            }
            if (groupingKey.Count > 0)
            {
                // there is a group by, so that is a unique key
                uniqueKeys.Add(groupingKey);
            }

            foreach (Set<string> uniqueKey in CollectUniqueKeys(projection.Source))
            {
                // map the unique key through the projection
                Set<string> mappedKey = projection.MapKey(uniqueKey);
                if (mappedKey != null)
                {
                    uniqueKeys.Add(mappedKey);
                }
            }
            return uniqueKeys;
        }

        /// <summary>
        /// For a join, we need to check the mapping on the expression to try and discover
        /// which, if any, of the branches of result contain a unique key. If they are joining
        /// to a unique key, both the left and right branches can be removed because they 
        /// add no additional rows. So we should just return unique keys on the appropriate
        /// sides. If a combination key is required to enforce uniqueness, we can return the
        /// combination key consisting of the full unique key on the left combined with the
        /// full unique key on the right. Another condition that can be asserted here, is
        /// join(A, B) the result set is bounded by "A" to be the number of rows in the 
        /// left of the join.
        /// </summary>
        /// <param name="join"></param>
        /// <returns></returns>
        public override IEnumerable<Set<string>> Visit(Join join)
        {
            // If the right side is joined on its unique key, each left row matches at most one
            // right row, so the left keys stay unique. The same holds the other way round. This
            // depends on the join type only through the expression.
            Set<Set<string>> uniqueKeys = new Set<Set<string>>();
            if (IsJoiningToUniqueKeyOnRight(join))
            {
                uniqueKeys.AddRange(Visit(join.Left));
            }
            if (IsJoiningToUniqueKeyOnLeft(join))
            {
                uniqueKeys.AddRange(Visit(join.Right));
            }

            if (uniqueKeys.Count > 0)
            {
                return uniqueKeys;
            }

            // neither the left nor the right is the unique key, we need to make a 
            // composite key based on the data from both sides of the join, or possibly
            // we need to make a more complicated decision about joining to handle
            // outer joins. 

            // for outer joins, we need the left result to remain in place, and 
            // cannot re-order the left and right parts of the join. We still need
            // the primary keys though.

            // generate unique keys for each side of the join, then create the set union
            // for each combination of the left unique key with the right unique key
            foreach (Set<string> leftUniqueKey in Visit(join.Left))
            {
                foreach (Set<string> rightUniqueKey in Visit(join.Right))
                {
                    Set<string> combinedUniqueKey = new Set<string>();
                    combinedUniqueKey.AddRange(leftUniqueKey);
                    combinedUniqueKey.AddRange(rightUniqueKey);
                    uniqueKeys.Add(combinedUniqueKey);
                }
            }

            return uniqueKeys;
        }

        /// <summary>
        /// Does the join expression and join type combine with the column names to the
        /// the unique key for the left side of the join? 
        /// </summary>
        /// <param name="join"></param>
        /// <returns></returns>
        public bool IsJoiningToUniqueKeyOnLeft(Join join)
        {
            return DoesJoinToUniqueKey(join.Left, join.Expression, "LeftTable");
        }

        /// <summary>
        /// Does the join expression and join type combine with the column names to the
        /// the unique key for the right side of the join? 
        /// </summary>
        /// <param name="join"></param>
        /// <returns></returns>
        public bool IsJoiningToUniqueKeyOnRight(Join join)
        {
            return DoesJoinToUniqueKey(join.Right, join.Expression, "RightTable");
        }

        /// <summary>
        /// True when every column of some unique key of rowSet is referenced under tableName in the
        /// expression. A fresh collector is used, so the call is stateless.
        /// </summary>
        private bool DoesJoinToUniqueKey(RowSet rowSet, Expression expression, string tableName)
        {
            IEnumerable<string> columnNamesInJoin = new ExpressionColumnNameCollector(expression, tableName).ColumnNames;
            foreach (Set<string> uniqueKey in new UniqueKeyCollector().CollectUniqueKeys(rowSet))
            {
                if (uniqueKey.IsSubsetOf(columnNamesInJoin))
                {
                    return true;
                }
            }
            return false;
        }

        public override IEnumerable<Set<string>> Visit(Table table)
        {
            return table.UniqueKeys;
        }
    }

    /// <summary>
    /// Collects primary keys for each rowset based on the column names at the leaf nodes
    /// of the rowset tree.
    /// </summary>
    public class PrimaryKeyCollector : RowSetVisitor<Set<string>>
    {
        public Set<string> CollectPrimaryKey(RowSet rowSet)
        {
            return Visit(rowSet);
        }

        public override Set<string> Visit(Filter filter)
        {
            return Visit(filter.Source);
        }

        public override Set<string> Visit(OrderConstraint orderConstraint)
        {
            return Visit(orderConstraint.Source);
        }

        /// <summary>
        /// The mapped source key is preferred and the group-by columns are the fallback. Null means
        /// no primary key is known.
        /// </summary>
        public override Set<string> Visit(Projection projection)
        {
            Set<string> key = CollectPrimaryKey(projection.Source);
            if (key != null)
            {
                Set<string> mappedKey = projection.MapKey(key);
                if (mappedKey != null)
                {
                    return mappedKey;
                }
            }

            Set<string> groupingKey = new Set<string>();
            foreach (ProjectionColumn projectionColumn in projection.ProjectionColumns)
            {
                if (projectionColumn.IsGroupBy)
                {
                    groupingKey.Add(projectionColumn.ColumnName);
                }
            }
            if (groupingKey.Count > 0)
            {
                return groupingKey;
            }
            return null;
        }

        /// <summary>
        /// Null on either side makes the whole join keyless. Otherwise the key is the union of both
        /// keys.
        /// </summary>
        public override Set<string> Visit(Join join)
        {
            Set<string> leftKey = Visit(join.Left);
            if (leftKey == null)
            {
                return null;
            }
            Set<string> rightKey = Visit(join.Right);
            if (rightKey == null)
            {
                return null;
            }
            Set<string> key = new Set<string>();
            key.AddRange(leftKey);
            key.AddRange(rightKey);
            return key;
        }

        public override Set<string> Visit(Table table)
        {
            return table.PrimaryKey;
        }
    }

    /// <summary>
    /// Builds expressions.
    /// </summary>
    public class ExpressionBuilder
    {
        /// <summary>
        /// Create a join expression under the assumption that both tables being
        /// joined contains all of the specified columns names.
        /// </summary>
        public static Expression CreateJoinExpression(params string[] columnNames)
        {
            // With no column names the result is null, and CreateAnd folds each equality into a
            // left-nested And chain.
            Expression joinExpression = null;
            foreach (string columnName in columnNames)
            {
                joinExpression = CreateAnd(joinExpression, CreateJoinExpression(columnName));
            }
            return joinExpression;
        }

        /// <summary>
        /// Create an equals join expression under the assumption that both tables being joined
        /// contain the specified column name.
        /// </summary>
        public static Expression CreateJoinExpression(string columnName)
        {
            return new Operator(OperatorEnum.EqualTo,
                new Column("LeftTable", columnName),
                new Column("RightTable", columnName));
        }

        /// <summary>
        /// A null argument means "no condition" and yields the other argument, which lets callers
        /// fold from a null seed.
        /// </summary>
        public static Expression CreateAnd(Expression arg1, Expression arg2)
        {
            if (arg1 == null)
            {
                return arg2;
            }
            else if (arg2 == null)
            {
                return arg1;
            }
            return new Operator(OperatorEnum.And, arg1, arg2);
        }

        public static Expression CreateOr(Expression arg1, Expression arg2)
        {
            if (arg1 == null)
            {
                return arg2;
            }
            if (arg2 == null)
            {
                return arg1;
            }
            return new Operator(OperatorEnum.Or, arg1, arg2);
        }
    }

    [Serializable]
    public class OrderConstraint : RowSet
    {
        private RowSet m_source;
        private List<OrderByExpression> m_orderByExpressions = new List<OrderByExpression>();
        private List<Expression> m_partitionExpressions = new List<Expression>();
        private int m_minRank;
        private int m_maxRank;

        /// <summary>
        /// Column names are checked against the source before any state is stored.
        /// orderByExpressions must not be null, but partitionExpressions may be.
        /// </summary>
        public OrderConstraint(RowSet source, IEnumerable<OrderByExpression> orderByExpressions, IEnumerable<Expression> partitionExpressions, int minRank, int maxRank)
        {
            // check all of the column names
            foreach (OrderByExpression orderByExpression in orderByExpressions)
            {
                CheckColumnNames(source, orderByExpression.Expression, null);
            }
            CheckColumnNames(source, partitionExpressions, null);

            m_source = source;
            m_orderByExpressions.AddRange(orderByExpressions);
            if (partitionExpressions != null)
            {
                m_partitionExpressions.AddRange(partitionExpressions);
            }
            m_minRank = minRank;
            m_maxRank = maxRank;
        }

        public RowSet Source
        {
            get
            {
                return m_source;
            }
        }

        public IEnumerable<OrderByExpression> OrderByExpressions
        {
            get
            {
                return m_orderByExpressions;
            }
        }

        public IEnumerable<Expression> PartitionExpressions
        {
            get
            {
                return m_partitionExpressions;
            }
        }

        public int MinRank
        {
            get
            {
                return m_minRank;
            }
        }

        public int MaxRank
        {
            get
            {
                return m_maxRank;
            }
        }

        public override T Visit<T>(RowSetVisitor<T> rowSetVisitor)
        {
            return rowSetVisitor.Visit(this);
        }

        public override string ToString()
        {
            return StringMethods.IndentNewLines("order constraint " +
                    "order by exprs: " + CollectionMethods.ToString(m_orderByExpressions, ", ") +
                    " partition exprs: " + CollectionMethods.ToString(m_partitionExpressions, ", ") +
                    " min rank: " + m_minRank +
                    " max rank: " + m_maxRank +
                    "\n" + m_source);
        }
    }
}

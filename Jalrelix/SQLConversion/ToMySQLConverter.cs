/*
 * Adapts the generic SQL converter to MySQL. It supplies the MySQL expression converter, emits
 * nothing for TOP, adds a placeholder FROM when there is none, and writes rank windows as LIMIT
 * offset, count. A top-N-per-partition constraint becomes a correlated filter. A subquery over the
 * same source, restricted to the outer row's partition, builds an ordered GROUP_CONCAT list of
 * distinct padded sort keys. FIND_IN_SET then checks how far into that list the outer row's key
 * appears.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Jalrelix.RelationalAlgebra;
using Jalrelix.Utility;

namespace Jalrelix.SQLConversion
{
	public class ToMySqlConverter : ToSQLConverter
	{
		#region Construction

		public ToMySqlConverter(RowSet rowSet, IEnumerable<String> groupingColumnNames)
			: base(rowSet, groupingColumnNames)
		{
		}

		#endregion

		#region Methods

		protected override ToSQLExpressionConverter CreateToSQLExpressionConverter(SQLParams sqlParams)
		{
			return new ToMySqlExpressionConverter(sqlParams);
		}

		/// <summary>
		/// MySQL has no TOP; row limits come from AppendLimitClause instead.
		/// </summary>
		protected override void AppendTop(SQLStatement sqlStatement, StringBuilder sb)
		{
		}

		protected override void AppendFromClause(SQLStatement sqlStatement, StringBuilder sb)
		{
			if (sqlStatement.FromClause != null)
				base.AppendFromClause(sqlStatement, sb);
			else
				sb.Append("\nFROM (select 1) AS x");
		}

		protected override void AppendLimitClause(SQLStatement sqlStatement, StringBuilder sb)
		{
			int minRank = sqlStatement.MinRank;
			// Example: MinRank 10 and MaxRank 19 give LIMIT 10, 10. With no upper bound the count
			// stays int.MaxValue.
			int limit = sqlStatement.MaxRank == int.MaxValue ? int.MaxValue : sqlStatement.MaxRank - sqlStatement.MinRank + 1;

			if (sqlStatement.MinRank != 0 || sqlStatement.MaxRank != int.MaxValue)
			{
				sb.Append("\nLIMIT ");
				sb.Append(minRank.ToString());
				sb.Append(", ");
				sb.Append(limit.ToString());
			}
		}

		public override SQLStatement Visit(OrderConstraint orderConstraint)
		{
			// The source is converted twice, so the outer query and the subquery each get their
			// own statement. Results that are grouped or already rank-limited are wrapped as
			// derived tables first, so the added filter applies to their output rows.
			SQLStatement baseStmt = Visit(orderConstraint.Source);
			if (baseStmt.IsOrderConstrained || baseStmt.GroupByClause != null)
				baseStmt = WrapStmt(baseStmt);

			SQLStatement baseStmtAll = Visit(orderConstraint.Source);
			if (baseStmtAll.IsOrderConstrained || baseStmtAll.GroupByClause != null)
				baseStmtAll = WrapStmt(baseStmtAll);

			ColumnMapper colMapper = new ColumnMapper(baseStmt.Selects, null);
			ColumnMapper colMapperAll = new ColumnMapper(baseStmtAll.Selects, null);
			List<OrderByItem> orderByItems = new List<OrderByItem>();

			List<string> orderByExpressionStrings = new List<string>();
			List<string> orderByExpressionStrings2 = new List<string>();
			foreach (OrderByExpression orderByExp in orderConstraint.OrderByExpressions)
			{
				// Each sort key becomes CAST(key * 1.0 AS CHAR) plus 0.0 * 1.0. The two mapped
				// versions refer to the subquery's columns and the outer statement's columns
				// respectively.
				Expression mappedExp = new Operator(OperatorEnum.Plus,
					new Operator(OperatorEnum.CastToChar, new Operator(OperatorEnum.Multiply, orderByExp.Expression, new Constant(1.0))),
					new Operator(OperatorEnum.Multiply, new Constant(0.0), new Constant(1.0)));
				Expression mappedExpAll = colMapperAll.Map(mappedExp);
				Expression mappedExp2 = colMapper.Map(mappedExp);
				string mappedExpString = m_toSQLExpressionConverter.ConvertToSQL(mappedExpAll);	// hack to make sure it's selected in the subquery (!)
				string mappedExpString2 = m_toSQLExpressionConverter.ConvertToSQL(mappedExp2);	// hack to make sure it's selected in the subquery (!)
				// Both sides are padded the same way, so the outer row's key string can equal an
				// entry in the concatenated list.
				orderByExpressionStrings.Add("lpad(" + mappedExpString + ", 20, '0')");
				orderByExpressionStrings2.Add("lpad(" + mappedExpString2 + ", 20, '0')");
				// Ordering inside GROUP_CONCAT uses the unpadded, subquery-mapped expression with
				// the requested direction.
				orderByItems.Add(new OrderByItem(m_toSQLExpressionConverter.ConvertToSQL(colMapperAll.Map(orderByExp.Expression)), orderByExp.OrderDirection));
			}
			SQLStatement stmt = new SQLStatement(
				false,
				0,
				int.MaxValue,
				new Selects(),
				null,
				null,
				null,
				null,
				orderByItems);

			StringBuilder selectBuilder = new StringBuilder();
			// DISTINCT collapses tied keys into one list position, so ties share a rank.
			selectBuilder.Append("GROUP_CONCAT(DISTINCT CONCAT_WS('+', " + orderByExpressionStrings.ToString(",") + ") ");
			AppendOrderByClause(stmt, selectBuilder);
			selectBuilder.Append(")");

			Selects newSelects = new Selects("c", selectBuilder.ToString(), new Constant(0));

			// add part filter	
			Expression whereExp = null;
			String groupByClause = null;
			foreach (Expression partExp in orderConstraint.PartitionExpressions)
			{
				// Each partition expression adds an equality between outer and subquery columns,
				// which ties the subquery to the outer row's partition.
				whereExp = ExpressionBuilder.CreateAnd(whereExp,
					new Operator(OperatorEnum.EqualTo, colMapper.Map(partExp), colMapperAll.Map(partExp)));

				AddCommaSeparatedClause(groupByClause, m_toSQLExpressionConverter.ConvertToSQL(colMapperAll.Map(partExp)));
			}

			SQLStatement newStmt2 = new SQLStatement(false, 0, int.MaxValue, newSelects, baseStmtAll.FromClause, baseStmtAll.WhereClause, groupByClause, null, null);
			if (whereExp != null)
				newStmt2 = AddFilter(newStmt2, m_toSQLExpressionConverter.ConvertToSQL(whereExp));

			// FIND_IN_SET counts positions from 1. For example, MaxRank 2 gives 3, so rows whose
			// key sits at position 3 or earlier pass.
			int maxRank = orderConstraint.MaxRank + 1;

			// add subselect
			string exists = maxRank.ToString()
				+ " >= FIND_IN_SET(CONCAT_WS('+', "
				+ orderByExpressionStrings2.ToString(",")
				+ "), ("
				+ SqlStatementToSQLString(newStmt2).IndentNewLines()
				+ "))";
			// The filtered statement is wrapped again, so it reaches callers as a derived table.
			return WrapStmt(AddFilter(baseStmt, exists));
		}

		#endregion
	}
}

using System.Collections;
using System.Collections.Generic;
using Jalrelix.RelationalAlgebra;
using Jalrelix.Utility;

namespace Jalrelix.SQLConversion
{
	public class ToSQLServer2000Converter : ToSQLConverter
	{
		#region Construction

		public ToSQLServer2000Converter(RowSet rowSet, IEnumerable<string> groupingColumnNames)
			: base(rowSet, groupingColumnNames)
		{
		}

		#endregion

		#region Methods

		protected override ToSQLExpressionConverter CreateToSQLExpressionConverter(SQLParams sqlParams)
		{
			return new ToSQLServer2000ExpressionConverter(sqlParams);
		}

		/// <summary>
		/// Builds the outer statement and a second one for the subquery from the same source. Rows
		/// are kept when their order values match one of the top MaxRank rows of the matching partition.
		/// </summary>
		public override SQLStatement Visit(OrderConstraint orderConstraint)
		{
			SQLStatement baseStmtAll = Visit(orderConstraint.Source);
			// A statement that already has a rank window or grouping is wrapped so the new filter
			// and ordering apply to its result.
			if (baseStmtAll.IsOrderConstrained || baseStmtAll.GroupByClause != null)
				baseStmtAll = WrapStmt(baseStmtAll);

			SQLStatement baseStmt = Visit(orderConstraint.Source);
			if (baseStmt.IsOrderConstrained || baseStmt.GroupByClause != null)
				baseStmt = WrapStmt(baseStmt);

			ColumnMapper colMapper = new ColumnMapper(baseStmt.Selects, null);
			List<OrderByItem> orderByItems = new List<OrderByItem>();
			Selects newSelects = new Selects();
			int colCounter = 0;
			foreach (OrderByExpression orderByExp in orderConstraint.OrderByExpressions)
			{
				// Adding 0 makes this a computed expression instead of a bare column, so it is
				// selected in the subquery.
				Expression mappedExp = colMapper.Map( new Operator(OperatorEnum.Plus, orderByExp.Expression, new Constant(0)) );	// hack to make sure it's selected in the subquery (!)
				string expString = m_toSQLExpressionConverter.ConvertToSQL(mappedExp);
				orderByItems.Add(new OrderByItem(expString, orderByExp.OrderDirection));
				// Generated column names column0, column1 and so on follow the order-by positions.
				newSelects.Add(new Select("column" + colCounter.ToString(), expString, mappedExp));
				colCounter++;
			}
			SQLStatement stmt = new SQLStatement(
				false,
				0,
				orderConstraint.MaxRank,
				newSelects,
				baseStmt.FromClause,
				baseStmt.WhereClause,
				baseStmt.GroupByClause,
				baseStmt.HavingClause,
				orderByItems);

			// add part filter	
			ColumnMapper partColMapper = new ColumnMapper(baseStmtAll.Selects, null);
			Expression whereExp = null;
			// Relates each inner partition value to the outer row, so ranking is done per
			// partition.
			foreach (Expression partExp in orderConstraint.PartitionExpressions)
				whereExp = ExpressionBuilder.CreateAnd(whereExp,
					new Operator(OperatorEnum.EqualTo, partColMapper.Map(partExp), colMapper.Map(partExp)));

			if (whereExp != null)
				stmt = AddFilter(stmt, m_toSQLExpressionConverter.ConvertToSQL(whereExp));

			// build where clause
			string whereClause = "(";
			string separator = "";
			int whereColCounter = 0;
			foreach (OrderByExpression orderByExp in orderConstraint.OrderByExpressions)
			{
				// The same +0 expression is built against the outer columns, so each comparison
				// matches the subquery select list.
				Expression mappedExp = partColMapper.Map( new Operator(OperatorEnum.Plus, orderByExp.Expression, new Constant(0)) );	// hack to make sure it's selected in the subquery (!)
				string expString = m_toSQLExpressionConverter.ConvertToSQL(mappedExp);
				whereClause += separator + "ocRanked.column" + whereColCounter.ToString() + " = " + expString;
				separator = " AND ";
				whereColCounter++;
			}
			whereClause += ")";

			// add subselect
			string clause = "EXISTS (SELECT * FROM ("
				+ SqlStatementToSQLString(stmt).IndentNewLines()
				+ ") AS ocRanked WHERE "
				+ whereClause
				+ ")";
			return AddFilter(baseStmtAll, clause);
		}
		#endregion
	}
}

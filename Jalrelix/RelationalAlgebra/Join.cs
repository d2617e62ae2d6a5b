/*
 * Represents a join of a left and a right rowset under a join type and a condition Expression
 * whose columns are qualified as LeftTable or RightTable. AddNew turns two column-name lists into
 * an equality condition, builds the Join and appends it to the caller's list.
 */
using System.Collections.Generic;

namespace Jalrelix.RelationalAlgebra
{
    using System;
	/// <summary>
	/// Join of two tables using the expression.
	/// </summary>
    [Serializable]
	public class Join : RowSet
	{
		private RowSet m_left;
		private RowSet m_right;
		private JoinTypeEnum m_joinType;
		private Expression m_expression;

        public static Join AddNew(List<Join> joins, RowSet fromRowSet, RowSet toRowSet, JoinTypeEnum joinType, string fromColumnNamesString, string toColumnNamesString)
        {
            IList<string> fromColumns = Jalrelix.Utility.StringMethods.SplitNames(fromColumnNamesString);
            IList<string> toColumns = Jalrelix.Utility.StringMethods.SplitNames(toColumnNamesString);
            // Names are paired by position, so both lists must have the same length.
            if (fromColumns.Count != toColumns.Count)
            {
                throw new ArgumentException("The number of column names must be the same for \"from\" and \"to\" tables.", "toColumnNamesString");
            }

			// The condition starts as null because CreateAnd returns its other argument when one
			// is null. For from [a, b] and to [x, y] this yields And(EqualTo(LeftTable.a,
			// RightTable.x), EqualTo(LeftTable.b, RightTable.y)), and empty lists leave the
			// condition null.
			Expression expression = null;
			for (int i = 0; i < fromColumns.Count; i++)
			{
				expression = ExpressionBuilder.CreateAnd(expression,
					new Operator(OperatorEnum.EqualTo,
						new Column("LeftTable", fromColumns[i]),
						new Column("RightTable", toColumns[i])));
			}

            Join join = new Join(fromRowSet, toRowSet, joinType, expression);
       
            joins.Add(join);
            return join;
        }

		public Join(RowSet left, RowSet right, JoinTypeEnum joinType, Expression expression)
		{
			// Each side is checked only against the columns qualified for it, before any field is
			// assigned.
			CheckColumnNames(left, expression, "LeftTable");
			CheckColumnNames(right, expression, "RightTable");

			m_left = left;
			m_right = right;
			m_joinType = joinType;
			m_expression = expression;
		}

		public RowSet Left
		{
			get
			{
				return m_left;
			}
		}

		public RowSet Right
		{
			get
			{
				return m_right;
			}
		}

        public JoinTypeEnum JoinType
        {
            get
            {
                return m_joinType;
            }
        }

		public Expression Expression
		{
			get
			{
				return m_expression;
			}
		}

		public override T Visit<T>(RowSetVisitor<T> rowSetVisitor)
		{
			return rowSetVisitor.Visit(this);
		}

		public override string ToString()
		{
			return Jalrelix.Utility.StringMethods.IndentNewLines("join " + JoinType + " " + m_expression + "\n" + m_left + "\n" + m_right);
		}
	}
}

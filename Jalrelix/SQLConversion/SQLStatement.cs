/*
 * Holds the parts of one SELECT as separate SQL fragments, plus a DISTINCT flag and a row-rank
 * window. Converters read these parts back and build new or wrapped statements rather than editing
 * existing ones. Copy gives the new statement its own order-by list but shares the same Selects
 * object.
 */
using System.Collections.Generic;
using Jalrelix.RelationalAlgebra;

namespace Jalrelix.SQLConversion
{
	/// <summary>
	/// Represents a SQL statement.
	/// </summary>
	public class SQLStatement
	{
		bool m_isDistinct;
		int m_minRank;
		/// <summary>
		/// int.MaxValue means no upper bound, and a MinRank of 0 means no lower bound.
		/// </summary>
		int m_maxRank = int.MaxValue;
		Selects m_selects;
		string m_fromClause;
		string m_whereClause;
		string m_groupByClause;
		string m_havingClause;
		List<OrderByItem> m_orderByClause = new List<OrderByItem>();

		internal SQLStatement(bool isDistinct, int minRank, int maxRank, Selects selects, string fromClause, string whereClause, string groupByClause, string havingClause, IEnumerable<OrderByItem> orderByClause)
		{
			m_isDistinct = isDistinct;
			m_minRank = minRank;
			m_maxRank = maxRank;
			m_selects = selects;
			m_fromClause = fromClause;
			m_whereClause = whereClause;
			m_groupByClause = groupByClause;
			m_havingClause = havingClause;
			// A null order-by sequence leaves the list empty instead of failing.
			if (orderByClause != null)
				m_orderByClause.AddRange(orderByClause);
		}

		SQLStatement(SQLStatement src)
		{
			this.m_isDistinct = src.m_isDistinct;
			m_minRank = src.m_minRank;
			m_maxRank = src.m_maxRank;
			this.m_selects = src.m_selects;
			this.m_fromClause = src.m_fromClause;
			this.m_whereClause = src.m_whereClause;
			this.m_groupByClause = src.m_groupByClause;
			this.m_havingClause = src.m_havingClause;
			this.m_orderByClause.AddRange(src.m_orderByClause);
		}

		internal SQLStatement Copy()
		{
			return new SQLStatement(this);
		}

		internal bool IsDistinct { get { return m_isDistinct; } }
		public int MinRank { get { return m_minRank; } }
		public int MaxRank { get { return m_maxRank; } }
		internal Selects Selects { get { return m_selects; } }
		internal string FromClause { get { return m_fromClause; } }
		internal string WhereClause { get { return m_whereClause; } }
		internal string GroupByClause { get { return m_groupByClause; } }
		internal string HavingClause { get { return m_havingClause; } }
		internal IEnumerable<OrderByItem> OrderByClause { get { return m_orderByClause; } }
		/// <summary>
		/// True when either bound is set. For example, MinRank 0 with MaxRank 9 gives true. The
		/// MySQL converter wraps such statements before adding filters.
		/// </summary>
		internal bool IsOrderConstrained { get { return m_minRank > 0 || m_maxRank < int.MaxValue; } }
	}
}

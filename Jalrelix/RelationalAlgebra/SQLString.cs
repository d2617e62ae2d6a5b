using System;

namespace Jalrelix.RelationalAlgebra
{
    /// <summary>
    /// SQL string does it match column names and does it just get sucked in 
    /// wholesale into the query. Avoid using this but if you need it avoid
    /// using it directly.
    /// </summary>
    [Serializable]
    public class SQLString : Expression
    {
        /// <summary>
        /// The text is passed through verbatim: ToString returns it unchanged, with no column
        /// checks.
        /// </summary>
        private string m_sql;

        public SQLString(string sql)
        {
            m_sql = sql;
        }

        public string SQL
        {
            get
            {
                return m_sql;
            }
        }

        public override T Visit<T>(ExpressionVisitor<T> expressionVisitor)
        {
            return expressionVisitor.Visit(this);
        }

        public override string ToString()
        {
            return m_sql;
        }
    }
}

using System;
using System.Collections.Generic;

namespace Jalrelix.FormulaExecution
{
    /// <summary>
    /// A query ready to be sent to a database: the query text and the values of the named
    /// parameters it refers to. A query with no parameters has an empty map.
    /// </summary>
    public class ExecutableQuery
    {
        #region Members

        private readonly string m_queryString;
        private readonly IDictionary<string, object> m_parameters;

        #endregion

        #region Construction

        public ExecutableQuery(string queryString)
            : this(queryString, new Dictionary<string, object>())
        {
        }

        /// <summary>
        /// The parameter names are given without the leading "@" the query text uses.
        /// </summary>
        public ExecutableQuery(string queryString, IDictionary<string, object> parameters)
        {
            m_queryString = queryString;
            m_parameters = parameters;
        }

        #endregion

        #region Properties

        public string QueryString
        {
            get { return m_queryString; }
        }

        public IDictionary<string, object> Parameters
        {
            get { return m_parameters; }
        }

        #endregion

        public override string ToString()
        {
            return m_queryString;
        }
    }
}

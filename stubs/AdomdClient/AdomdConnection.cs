// Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient) and the OLAP server behind it:
// no OLAP server runs here and the real client cannot open a connection under Mono. Only the
// members the project calls are written; OlapServer answers the statements.
using System;

namespace Microsoft.AnalysisServices.AdomdClient
{
    /// <summary>
    /// A connection to the stand-in OLAP server. It holds the connection string and whether it is
    /// open; nothing is sent anywhere.
    /// </summary>
    public class AdomdConnection : IDisposable
    {
        #region Members

        private string m_connectionString;
        private bool m_isOpen;

        #endregion

        #region Construction

        public AdomdConnection()
            : this(null)
        {
        }

        public AdomdConnection(string connectionString)
        {
            m_connectionString = connectionString;
        }

        #endregion

        #region Properties

        public string ConnectionString
        {
            get { return m_connectionString; }
            set { m_connectionString = value; }
        }

        internal bool IsOpen
        {
            get { return m_isOpen; }
        }

        #endregion

        #region Methods

        public void Open()
        {
            if (m_isOpen)
                throw new InvalidOperationException("The connection is already open.");
            m_isOpen = true;
        }

        public void Close()
        {
            m_isOpen = false;
        }

        public void Dispose()
        {
            Close();
        }

        #endregion
    }
}

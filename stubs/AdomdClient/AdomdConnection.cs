// Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient) and the OLAP server behind it:
// no OLAP server runs here and the real client cannot open a connection under Mono. Only the
// members the project calls are written; OlapServer answers the statements.
using System;
using System.Data;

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

        /// <summary>
        /// The cubes of the catalog named in the connection string, as the stand-in server
        /// describes them (OlapServer). The connection must be open.
        /// </summary>
        public CubeCollection Cubes
        {
            get
            {
                if (!m_isOpen)
                    throw new InvalidOperationException("The connection is not open.");
                return OlapServer.GetCubes(m_connectionString);
            }
        }

        #endregion

        #region Methods

        public void Open()
        {
            if (m_isOpen)
                throw new InvalidOperationException("The connection is already open.");
            m_isOpen = true;
        }

        /// <summary>
        /// A schema rowset of the server, for example DBSCHEMA_CATALOGS (one row per catalog, its
        /// name in CATALOG_NAME). The stand-in applies no restrictions. The connection must be open.
        /// </summary>
        public DataSet GetSchemaDataSet(string schemaName, AdomdRestrictionCollection restrictions)
        {
            if (!m_isOpen)
                throw new InvalidOperationException("The connection is not open.");
            return OlapServer.GetSchemaDataSet(m_connectionString, schemaName);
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

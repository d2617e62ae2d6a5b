// Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient) and the OLAP server behind it:
// no OLAP server runs here and the real client cannot open a connection under Mono. Only the
// members the project calls are written; OlapServer answers the statements.
using System;

namespace Microsoft.AnalysisServices.AdomdClient
{
    /// <summary>
    /// An MDX statement to run on a connection.
    /// </summary>
    public class AdomdCommand : IDisposable
    {
        #region Members

        private string m_commandText;
        private AdomdConnection m_connection;

        #endregion

        #region Construction

        public AdomdCommand()
            : this(null, null)
        {
        }

        public AdomdCommand(string commandText)
            : this(commandText, null)
        {
        }

        public AdomdCommand(string commandText, AdomdConnection connection)
        {
            m_commandText = commandText;
            m_connection = connection;
        }

        #endregion

        #region Properties

        public string CommandText
        {
            get { return m_commandText; }
            set { m_commandText = value; }
        }

        public AdomdConnection Connection
        {
            get { return m_connection; }
            set { m_connection = value; }
        }

        #endregion

        public void Dispose()
        {
        }
    }
}

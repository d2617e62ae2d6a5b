// Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient) and the OLAP server behind it:
// no OLAP server runs here and the real client cannot open a connection under Mono. Only the
// members the project calls are written; OlapServer answers the statements.
using System;
using System.Data;

namespace Microsoft.AnalysisServices.AdomdClient
{
    /// <summary>
    /// Fills a DataSet with the flattened answer to its select command: one table, one column per
    /// member on the columns axis, named by the member's unique name.
    /// </summary>
    public class AdomdDataAdapter : IDisposable
    {
        private const string DefaultSourceTableName = "Table";

        private AdomdCommand m_selectCommand;

        #region Construction

        public AdomdDataAdapter()
        {
        }

        public AdomdDataAdapter(AdomdCommand selectCommand)
        {
            m_selectCommand = selectCommand;
        }

        public AdomdDataAdapter(string selectCommandText, AdomdConnection selectConnection)
            : this(new AdomdCommand(selectCommandText, selectConnection))
        {
        }

        #endregion

        public AdomdCommand SelectCommand
        {
            get { return m_selectCommand; }
            set { m_selectCommand = value; }
        }

        /// <summary>
        /// Adds the answer as a table named "Table" and returns the number of rows added. Like the
        /// data adapters of ADO.NET, it opens a closed connection for the call and closes it again.
        /// </summary>
        public int Fill(DataSet dataSet)
        {
            AdomdConnection connection = m_selectCommand.Connection;
            if (connection == null)
                throw new InvalidOperationException("The select command has no connection.");
            bool wasOpen = connection.IsOpen;
            if (!wasOpen)
                connection.Open();
            try
            {
                DataTable answer = OlapServer.Execute(connection.ConnectionString, m_selectCommand.CommandText);
                answer.TableName = DefaultSourceTableName;
                dataSet.Tables.Add(answer);
                return answer.Rows.Count;
            }
            finally
            {
                if (!wasOpen)
                    connection.Close();
            }
        }

        public void Dispose()
        {
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using MySqlConnector;
using Jalrelix.DatabaseConversion;
using Jalrelix.DatabaseMappings;
using Jalrelix.QuerySpecification;
using Jalrelix.RelationalAlgebra;
using Jalrelix.SQLConversion;
using Jalrelix.Utility;

namespace Jalrelix.FormulaExecution
{
    /// <summary>
    /// Runs specs on a relational database. The spec's formula becomes a row set over the
    /// mapping, the row set becomes SQL, and the SQL runs on the database with its constants
    /// passed as parameters.
    /// <para>
    /// The connection string picks the database. When its OLE DB "Provider" names SQL Server's
    /// provider, for example "Provider=SQLOLEDB;Data Source=...", the SQL is written for SQL
    /// Server 2000 and runs through SqlClient. Any other string is taken for MySQL or MariaDB:
    /// the SQL is written for MySQL and runs through MySqlConnector. The Provider keyword itself
    /// is dropped, because neither data provider accepts it.
    /// </para>
    /// </summary>
    public class RelAlgReportExecutor : IReportExecutor
    {
        #region Constants

        private const string ProviderKeyword = "Provider";
        private const string SQLServerProviderPrefix = "SQL";
        private const string SQLServerConnectionType = "SQL";
        private const string MySqlConnectionType = "MySQL";

        #endregion

        #region Members

        private static ILogger m_logger = LoggerProvider.GetLogger("RelAlgReportExecutor");

        private readonly RelAlgMapping m_mapping;
        private readonly string m_connectionString;
        private readonly bool m_isSQLServer;

        #endregion

        #region Construction

        public RelAlgReportExecutor(RelAlgMapping mapping, string connectionString)
        {
            m_mapping = mapping;
            DbConnectionStringBuilder connectionStringBuilder = new DbConnectionStringBuilder();
            connectionStringBuilder.ConnectionString = connectionString;
            object provider;
            connectionStringBuilder.TryGetValue(ProviderKeyword, out provider);
            // SQLOLEDB and SQLNCLI* are SQL Server's OLE DB providers.
            m_isSQLServer = provider != null && provider.ToString().StartsWith(SQLServerProviderPrefix, StringComparison.OrdinalIgnoreCase);
            if (connectionStringBuilder.Remove(ProviderKeyword))
                m_connectionString = connectionStringBuilder.ConnectionString;
            else
                m_connectionString = connectionString;
        }

        #endregion

        #region IReportExecutor Members

        /// <summary>
        /// The table is filled by the data provider's adapter, so its columns are the SQL's output
        /// columns, which carry the spec's column names.
        /// </summary>
        public DataSet Execute(DbQuerySpec spec)
        {
            ExecutableQuery query = BuildQuery(spec);
            m_logger.Debug(query.QueryString);
            DbProviderFactory factory = Factory;
            DataSet result = new DataSet();
            using (DbConnection connection = factory.CreateConnection())
            {
                connection.ConnectionString = m_connectionString;
                DbCommand command = connection.CreateCommand();
                command.CommandText = query.QueryString;
                foreach (KeyValuePair<string, object> parameter in query.Parameters)
                {
                    DbParameter dbParameter = command.CreateParameter();
                    dbParameter.ParameterName = "@" + parameter.Key;
                    dbParameter.Value = parameter.Value;
                    command.Parameters.Add(dbParameter);
                }
                DbDataAdapter adapter = factory.CreateDataAdapter();
                adapter.SelectCommand = command;
                adapter.Fill(result);
            }
            return result;
        }

        /// <summary>
        /// The suppressed-empty formula is the spec's formula itself unless the spec asks for
        /// empty rows to be hidden. Rows are ordered by the spec's grouping columns.
        /// </summary>
        public ExecutableQuery BuildQuery(DbQuerySpec spec)
        {
            RowSet rowSet = new FormulaToRowSetConvertor(m_mapping, spec.SuppressedEmptyFormula, spec.ColumnNames).Convert();
            ToSQLConverter converter;
            if (m_isSQLServer)
                converter = new ToSQLServer2000Converter(rowSet, spec.GroupingsAsDbColumnNames);
            else
                converter = new ToMySqlConverter(rowSet, spec.GroupingsAsDbColumnNames);
            return new ExecutableQuery(converter.SQL, converter.SQLParams.Map);
        }

        public string ConnectionType()
        {
            return m_isSQLServer ? SQLServerConnectionType : MySqlConnectionType;
        }

        public string ConnectionString()
        {
            return m_connectionString;
        }

        #endregion

        #region Properties

        private DbProviderFactory Factory
        {
            get
            {
                if (m_isSQLServer)
                    return SqlClientFactory.Instance;
                return MySqlConnectorFactory.Instance;
            }
        }

        #endregion
    }
}

using System;
using System.Data;
using Jalrelix.QuerySpecification;

namespace Jalrelix.FormulaExecution
{
    /// <summary>
    /// Turns a query specification into a query for one database and runs it there. The report
    /// generator also writes the query text, the connection type and the connection string into
    /// a report definition's data source, so the three must fit together.
    /// </summary>
    public interface IReportExecutor
    {
        /// <summary>
        /// Runs the query built for the spec. The result holds one table whose columns are named
        /// by the spec's column names.
        /// </summary>
        DataSet Execute(DbQuerySpec spec);

        /// <summary>
        /// Builds the query for the spec without running it.
        /// </summary>
        ExecutableQuery BuildQuery(DbQuerySpec spec);

        /// <summary>
        /// Name of the report data provider that reads this executor's queries.
        /// </summary>
        string ConnectionType();

        /// <summary>
        /// Connection string handed to that data provider.
        /// </summary>
        string ConnectionString();
    }
}

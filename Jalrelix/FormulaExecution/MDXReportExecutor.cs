using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.AnalysisServices.AdomdClient;
using Jalrelix.DatabaseConversion;
using Jalrelix.DatabaseMappings;
using Jalrelix.MDXAlgebra;
using Jalrelix.QuerySpecification;
using Jalrelix.Utility;

namespace Jalrelix.FormulaExecution
{
    /// <summary>
    /// Runs specs on an OLAP server. The spec's formula becomes an MDX report over the mapping's
    /// cube, the report gives one MDX statement, and the statement runs through ADOMD.NET.
    /// <para>
    /// A connection string naming the MSOLAP provider is for Analysis Services, and the statement
    /// is written in its dialect. Any other, such as an XMLA address of a Mondrian server, gets
    /// the Mondrian dialect.
    /// </para>
    /// </summary>
    public class MDXReportExecutor : IReportExecutor
    {
        #region Constants

        private const string AnalysisServicesProvider = "MSOLAP";
        private const string MultidimensionalConnectionType = "OLEDB-MD";
        private const string MeasuresDimension = "[Measures].";

        #endregion

        #region Members

        private static ILogger m_logger = LoggerProvider.GetLogger("MDXReportExecutor");

        private readonly MDXMapping m_mapping;
        private readonly string m_connectionString;
        private readonly IMDXExpressionToStringConvertor m_convertor;

        #endregion

        #region Construction

        public MDXReportExecutor(MDXMapping mapping, string connectionString)
        {
            m_mapping = mapping;
            m_connectionString = connectionString;
            if (connectionString.IndexOf(AnalysisServicesProvider, StringComparison.OrdinalIgnoreCase) >= 0)
                m_convertor = new MDXExpressionToAnalysisServicesStringConvertor();
            else
                m_convertor = new MDXExpressionToMondrianStringConvertor();
        }

        #endregion

        #region IReportExecutor Members

        /// <summary>
        /// The statement defines one measure per spec column, named "[Measures].[column name]",
        /// and the server names each answer column by the unique name of its measure. The answer
        /// is copied into a table whose columns are the spec's column names; a column whose
        /// measure the statement left out stays empty.
        /// </summary>
        public DataSet Execute(DbQuerySpec spec)
        {
            ExecutableQuery query = BuildQuery(spec);
            m_logger.Debug(query.QueryString);
            DataSet answer = new DataSet();
            using (AdomdConnection connection = new AdomdConnection(m_connectionString))
            {
                connection.Open();
                AdomdCommand command = new AdomdCommand(query.QueryString, connection);
                new AdomdDataAdapter(command).Fill(answer);
            }
            DataTable answerTable = answer.Tables[0];

            DataTable table = new DataTable(answerTable.TableName);
            foreach (DbQueryColumnSpec columnSpec in spec.DbQueryColumnSpecs)
            {
                // Two specs with the same column name share one measure, so one column.
                if (table.Columns.Contains(columnSpec.ColumnName))
                    continue;
                DataColumn answerColumn = AnswerColumn(answerTable, columnSpec.ColumnName);
                table.Columns.Add(columnSpec.ColumnName, answerColumn != null ? answerColumn.DataType : typeof(object));
            }
            foreach (DataRow answerRow in answerTable.Rows)
            {
                DataRow row = table.NewRow();
                foreach (DataColumn column in table.Columns)
                {
                    DataColumn answerColumn = AnswerColumn(answerTable, column.ColumnName);
                    if (answerColumn != null)
                        row[column] = answerRow[answerColumn];
                }
                table.Rows.Add(row);
            }

            DataSet result = new DataSet();
            result.Tables.Add(table);
            return result;
        }

        /// <summary>
        /// The spec's groupings put their levels on the rows; with simplifications allowed (a spec
        /// for humans only) measures that give no number are left off the columns.
        /// </summary>
        public ExecutableQuery BuildQuery(DbQuerySpec spec)
        {
            MDXReport report = FormulaToMDXReportConvertor.Create(m_mapping, spec.Formula, new List<MDXDimensionDesc>()).Convert();
            MDXStatement statement = report.MDXStatement(spec.Groupings, spec.OrderedColumnNames, spec.IsForHumansOnly, spec.SuppressEmpty, spec.TermsToSuppress, spec.CollapseLevels);
            return new ExecutableQuery(statement.StatementString(m_convertor));
        }

        public string ConnectionType()
        {
            return MultidimensionalConnectionType;
        }

        public string ConnectionString()
        {
            return m_connectionString;
        }

        #endregion

        #region Helpers

        private static DataColumn AnswerColumn(DataTable answerTable, string columnName)
        {
            return answerTable.Columns[MeasuresDimension + MDXExpression.Quote(columnName)];
        }

        #endregion
    }
}

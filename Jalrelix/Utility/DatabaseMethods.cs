using System;
using System.Data;
using System.Text;

namespace Jalrelix.Utility
{
    /// <summary>
    /// Database helpers for debugging.
    /// </summary>
    public static class DatabaseMethods
    {
        /// <summary>
        /// Writes every table of the data set (name, column names, then one line per row, values
        /// separated by tabs) to the debug log.
        /// </summary>
        public static void ShowDataSet(DataSet dataSet)
        {
            ILogger logger = LoggerProvider.GetLogger(typeof(DatabaseMethods));
            StringBuilder builder = new StringBuilder();
            builder.Append("DataSet ").Append(dataSet.DataSetName);
            foreach (DataTable table in dataSet.Tables)
            {
                builder.Append("\nTable ").Append(table.TableName).Append(" (").Append(table.Rows.Count).Append(" rows)\n");
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    if (i > 0)
                    {
                        builder.Append('\t');
                    }
                    builder.Append(table.Columns[i].ColumnName);
                }
                foreach (DataRow row in table.Rows)
                {
                    builder.Append('\n');
                    for (int i = 0; i < table.Columns.Count; i++)
                    {
                        if (i > 0)
                        {
                            builder.Append('\t');
                        }
                        builder.Append(ObjectMethods.SafeToString(row[i]));
                    }
                }
            }
            logger.Debug(builder.ToString());
        }
    }
}

// Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient) and the OLAP server behind it:
// no OLAP server runs here and the real client cannot open a connection under Mono. Only the
// members the project calls are written; OlapServer answers the statements.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using log4net;

namespace Microsoft.AnalysisServices.AdomdClient
{
    /// <summary>
    /// The stand-in OLAP server. It holds no cubes and no data: every MDX statement is answered
    /// with no rows, but with the columns a real server would return for the members on the
    /// statement's columns axis. Each statement is written to the log ("AdomdClient") so that a
    /// run shows the MDX it received.
    /// </summary>
    internal static class OlapServer
    {
        private const string SelectKeyword = "SELECT";
        private const string OnColumnsKeyword = "ON COLUMNS";

        private static readonly ILog m_log = LogManager.GetLogger("AdomdClient");

        /// <summary>
        /// Answers one statement sent over a connection with the given connection string.
        /// </summary>
        public static DataTable Execute(string connectionString, string statement)
        {
            m_log.Info("MDX statement received (connection \"" + connectionString + "\"):\n" + statement);
            DataTable answer = new DataTable();
            foreach (string memberName in ColumnsAxisMembers(statement))
            {
                if (!answer.Columns.Contains(memberName))
                    answer.Columns.Add(memberName, typeof(object));
            }
            m_log.Info("Answered with 0 rows and " + answer.Columns.Count + " columns.");
            return answer;
        }

        /// <summary>
        /// The members of the set written before "ON COLUMNS", for example "[Measures].[Sales]"
        /// and "[Measures].[Cost]" for "SELECT {[Measures].[Sales], [Measures].[Cost]} ON
        /// COLUMNS". Keywords, braces and commas are looked for outside bracketed names and
        /// quoted strings only.
        /// </summary>
        internal static IList<string> ColumnsAxisMembers(string statement)
        {
            List<string> members = new List<string>();
            string masked = Mask(statement);
            int select = masked.IndexOf(SelectKeyword, StringComparison.OrdinalIgnoreCase);
            if (select < 0)
                return members;
            int onColumns = masked.IndexOf(OnColumnsKeyword, select, StringComparison.OrdinalIgnoreCase);
            if (onColumns < 0)
                return members;
            int open = masked.IndexOf('{', select, onColumns - select);
            int close = masked.LastIndexOf('}', onColumns - 1, onColumns - select);
            if (open < 0 || close < open)
                return members;

            // Splits at the commas that are not nested in parentheses or braces.
            int depth = 0;
            int start = open + 1;
            for (int i = open + 1; i <= close; i++)
            {
                char c = masked[i];
                if (c == '(' || c == '{')
                    depth++;
                else if ((c == ')' || c == '}') && i < close)
                    depth--;
                else if ((c == ',' && depth == 0) || i == close)
                {
                    string member = statement.Substring(start, i - start).Trim();
                    if (member.Length > 0)
                        members.Add(member);
                    start = i + 1;
                }
            }
            return members;
        }

        /// <summary>
        /// A copy of the statement, of the same length, in which the characters inside bracketed
        /// names ("[a]]b]") and quoted strings ('x' or "x") are replaced by blanks.
        /// </summary>
        private static string Mask(string statement)
        {
            StringBuilder masked = new StringBuilder(statement);
            char closing = '\0';
            for (int i = 0; i < statement.Length; i++)
            {
                char c = statement[i];
                if (closing == '\0')
                {
                    if (c == '[')
                        closing = ']';
                    else if (c == '\'' || c == '"')
                        closing = c;
                    continue;
                }
                if (c == closing)
                {
                    // A doubled closing character stands for itself inside the name or string.
                    if (i + 1 < statement.Length && statement[i + 1] == closing)
                    {
                        masked[i] = ' ';
                        masked[i + 1] = ' ';
                        i++;
                        continue;
                    }
                    closing = '\0';
                    continue;
                }
                masked[i] = ' ';
            }
            return masked.ToString();
        }
    }
}

// Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient) and the OLAP server behind it:
// no OLAP server runs here and the real client cannot open a connection under Mono. Only the
// members the project calls are written; OlapServer answers the statements.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text;
using System.Xml;
using log4net;

namespace Microsoft.AnalysisServices.AdomdClient
{
    /// <summary>
    /// The stand-in OLAP server. It holds no data: every MDX statement is answered with no rows,
    /// but with the columns a real server would return for the members on the statement's columns
    /// axis. Each statement is written to the log ("AdomdClient") so that a run shows the MDX it
    /// received. The servers, catalogs and cube structures it serves to the metadata calls
    /// (AdomdConnection.Cubes, GetSchemaDataSet) are described in olap-catalog.xml, read from
    /// the file named by the ADOMD_OLAP_CATALOG environment variable or else from next to this
    /// assembly.
    /// </summary>
    internal static class OlapServer
    {
        private const string SelectKeyword = "SELECT";
        private const string OnColumnsKeyword = "ON COLUMNS";
        private const string CatalogFileName = "olap-catalog.xml";
        private const string CatalogFileVariable = "ADOMD_OLAP_CATALOG";
        private const string CatalogsSchema = "DBSCHEMA_CATALOGS";
        private const string MeasuresDimension = "Measures";
        private const string MeasuresLevel = "MeasuresLevel";
        private const string AllLevel = "(All)";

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

        #region Metadata

        /// <summary>
        /// Answers a schema rowset request; only DBSCHEMA_CATALOGS is served: one row per catalog
        /// of the connection's server, its name in the CATALOG_NAME column.
        /// </summary>
        public static DataSet GetSchemaDataSet(string connectionString, string schemaName)
        {
            if (!string.Equals(schemaName, CatalogsSchema, StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("The stand-in OLAP server serves no schema rowset " + schemaName + ".");
            DataTable catalogs = new DataTable("rowsetTable");
            catalogs.Columns.Add("CATALOG_NAME", typeof(string));
            foreach (XmlElement catalog in FindServer(connectionString).SelectNodes("Catalog"))
            {
                catalogs.Rows.Add(catalog.GetAttribute("name"));
            }
            DataSet answer = new DataSet();
            answer.Tables.Add(catalogs);
            return answer;
        }

        /// <summary>
        /// The cubes of the catalog named in the connection string ("Catalog" or "Initial
        /// Catalog"), on the server named by its "Data Source".
        /// </summary>
        public static CubeCollection GetCubes(string connectionString)
        {
            XmlElement server = FindServer(connectionString);
            string catalogName = ConnectionStringValue(connectionString, "Catalog");
            if (catalogName == null)
                catalogName = ConnectionStringValue(connectionString, "Initial Catalog");
            foreach (XmlElement catalog in server.SelectNodes("Catalog"))
            {
                if (!string.Equals(catalog.GetAttribute("name"), catalogName, StringComparison.OrdinalIgnoreCase))
                    continue;
                List<CubeDef> cubes = new List<CubeDef>();
                foreach (XmlElement cube in catalog.SelectNodes("Cube"))
                {
                    cubes.Add(ReadCube(cube));
                }
                return new CubeCollection(cubes);
            }
            throw new InvalidOperationException("The OLAP server " + server.GetAttribute("name") + " has no catalog named \"" + catalogName + "\".");
        }

        /// <summary>
        /// A cube as a real server gives it: the Measures dimension (one level, a member per
        /// measure) comes first among the dimensions, and a hierarchy with an all member starts
        /// with the (All) level. A hierarchy described without a name has its dimension's name.
        /// </summary>
        private static CubeDef ReadCube(XmlElement cubeNode)
        {
            List<Measure> measures = new List<Measure>();
            foreach (XmlElement measureNode in cubeNode.SelectNodes("Measure"))
            {
                List<Property> properties = new List<Property>();
                properties.Add(new Property("DEFAULT_FORMAT_STRING", measureNode.GetAttribute("formatString")));
                measures.Add(new Measure(measureNode.GetAttribute("name"), measureNode.GetAttribute("units"), new PropertyCollection(properties)));
            }

            List<Dimension> dimensions = new List<Dimension>();
            List<Level> measureLevels = new List<Level>();
            measureLevels.Add(new Level(MeasuresLevel, LevelTypeEnum.Regular, measures.Count, new LevelPropertyCollection(new List<LevelProperty>())));
            List<Hierarchy> measureHierarchies = new List<Hierarchy>();
            measureHierarchies.Add(new Hierarchy(MeasuresDimension, new LevelCollection(measureLevels)));
            dimensions.Add(new Dimension(MeasuresDimension, DimensionTypeEnum.Measure, new HierarchyCollection(measureHierarchies)));

            foreach (XmlElement dimensionNode in cubeNode.SelectNodes("Dimension"))
            {
                string dimensionName = dimensionNode.GetAttribute("name");
                List<Hierarchy> hierarchies = new List<Hierarchy>();
                foreach (XmlElement hierarchyNode in dimensionNode.SelectNodes("Hierarchy"))
                {
                    List<Level> levels = new List<Level>();
                    if (hierarchyNode.GetAttribute("hasAll") == "true")
                        levels.Add(new Level(AllLevel, LevelTypeEnum.All, 1, new LevelPropertyCollection(new List<LevelProperty>())));
                    foreach (XmlElement levelNode in hierarchyNode.SelectNodes("Level"))
                    {
                        List<LevelProperty> levelProperties = new List<LevelProperty>();
                        foreach (XmlElement propertyNode in levelNode.SelectNodes("Property"))
                        {
                            levelProperties.Add(new LevelProperty(propertyNode.GetAttribute("name")));
                        }
                        long memberCount = levelNode.HasAttribute("memberCount") ? long.Parse(levelNode.GetAttribute("memberCount")) : 0;
                        levels.Add(new Level(levelNode.GetAttribute("name"), LevelTypeEnum.Regular, memberCount, new LevelPropertyCollection(levelProperties)));
                    }
                    string hierarchyName = hierarchyNode.HasAttribute("name") ? hierarchyNode.GetAttribute("name") : dimensionName;
                    hierarchies.Add(new Hierarchy(hierarchyName, new LevelCollection(levels)));
                }
                dimensions.Add(new Dimension(dimensionName, DimensionTypeEnum.Other, new HierarchyCollection(hierarchies)));
            }
            return new CubeDef(cubeNode.GetAttribute("name"), new DimensionCollection(dimensions), new MeasureCollection(measures));
        }

        /// <summary>
        /// The Server element of the description whose name is the connection string's "Data
        /// Source"; throws, as a failed connection would, when the description has none.
        /// </summary>
        private static XmlElement FindServer(string connectionString)
        {
            string serverName = ConnectionStringValue(connectionString, "Data Source");
            string path = CatalogFilePath();
            XmlDocument description = new XmlDocument();
            description.Load(path);
            foreach (XmlElement server in description.DocumentElement.SelectNodes("Server"))
            {
                if (string.Equals(server.GetAttribute("name"), serverName, StringComparison.OrdinalIgnoreCase))
                    return server;
            }
            throw new InvalidOperationException("No OLAP server named \"" + serverName + "\" is described in " + path + ".");
        }

        /// <summary>
        /// The description file: the one the ADOMD_OLAP_CATALOG environment variable names, or
        /// else olap-catalog.xml next to this assembly. The assembly's code base is used, not its
        /// location, as ASP.NET may run a shadow copy of it.
        /// </summary>
        private static string CatalogFilePath()
        {
            string path = Environment.GetEnvironmentVariable(CatalogFileVariable);
            if (!string.IsNullOrEmpty(path))
                return path;
            string assemblyPath = new Uri(typeof(OlapServer).Assembly.CodeBase).LocalPath;
            return Path.Combine(Path.GetDirectoryName(assemblyPath), CatalogFileName);
        }

        /// <summary>
        /// The value of one keyword of a connection string, or null when it is not there.
        /// </summary>
        private static string ConnectionStringValue(string connectionString, string keyword)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            object value;
            if (!builder.TryGetValue(keyword, out value))
                return null;
            return value.ToString();
        }

        #endregion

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

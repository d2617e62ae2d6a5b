using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Jalrelix.DatabaseMappings;
using Jalrelix.DemoData;
using Jalrelix.DomainModelling;
using Jalrelix.Engines;
using Jalrelix.FormulaExecution;
using Jalrelix.Logic;
using Jalrelix.MSRDLGeneration;
using Jalrelix.QueryModifying;
using Jalrelix.QuerySpecification;
using Jalrelix.QueryViewing;
using Jalrelix.Querying;
using Jalrelix.Reports;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Microsoft.AnalysisServices.AdomdClient;
using Xunit;

namespace Jalrelix.Tests
{
    /// <summary>
    /// The demo engines, each built once (grammar and LR(1) tables) for all tests of the class. The
    /// subclasses only show the domain model and mapping the setups fill, for MeasureAdder and for
    /// an executor over another connection string.
    /// </summary>
    public class EngineFixture
    {
        public class NWinds : NWindsSetup
        {
            public DomainModel DomainModel { get { return m_domainModel; } }
            public RelAlgMapping RelAlgMapping { get { return m_relAlgMapping; } }
        }

        public class CallCentre : CallCentreSetup
        {
            public DomainModel DomainModel { get { return m_domainModel; } }
        }

        public readonly NWinds NWindsEngine = new NWinds();
        public readonly FoodMartSetup FoodMartEngine = new FoodMartSetup();
        public readonly CallCentre CallCentreEngine = new CallCentre();

        private readonly MemoryAppender m_olapLog = new MemoryAppender();

        /// <summary>
        /// Listens to the OLAP stand-in's logger "AdomdClient", which logs every statement it gets.
        /// </summary>
        public EngineFixture()
        {
            Logger logger = (Logger)LogManager.GetLogger(typeof(AdomdConnection).Assembly, "AdomdClient").Logger;
            logger.Level = log4net.Core.Level.Info;
            logger.AddAppender(m_olapLog);
            logger.Repository.Configured = true;
        }

        /// <summary>
        /// The MDX statements the stand-in received while the action ran.
        /// </summary>
        public List<string> OlapStatements(Action action)
        {
            m_olapLog.Clear();
            action();
            const string received = "MDX statement received";
            return m_olapLog.GetEvents()
                .Select(e => e.RenderedMessage)
                .Where(m => m.StartsWith(received))
                .Select(m => m.Substring(m.IndexOf('\n') + 1))
                .ToList();
        }

        /// <summary>
        /// A question picked from the engine's menus as the web part does: each step is the surface
        /// form of an offered modification, or null to move the edit position one word on.
        /// </summary>
        public static ReparsingQuery Question(Engine engine, params string[] steps)
        {
            ReparsingQuery query = engine.QueryEngine.DefaultQuery;
            foreach (string step in steps)
            {
                if (step == null)
                    query.EditPosition++;
                else
                    query.ApplyModification(query.Modifications().Single(m => m.ToString().Trim().TrimEnd('|').Trim() == step));
            }
            return query;
        }
    }

    public class EngineTests : IClassFixture<EngineFixture>
    {
        private readonly EngineFixture m_engines;

        public EngineTests(EngineFixture engines)
        {
            m_engines = engines;
        }

        private static string[] ColumnNames(DataTable table)
        {
            return table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
        }

        private static string[] DbColumnNames(IEnumerable<ReportColumn> columns)
        {
            return columns.Select(c => c.DbColumnName).ToArray();
        }

        #region Jobs

        /// <summary>
        /// NWindsSetup's question "revenue grouped by country" runs on MariaDB as the web part's
        /// result views run it: one view per grouping and one for the grand total.
        /// </summary>
        [Fact]
        public void NWindsAnswersRevenueByCountryFromMariaDB()
        {
            Engine engine = m_engines.NWindsEngine;
            ReparsingQuery query = EngineFixture.Question(engine, "revenue", "grouped by country");
            Assert.Equal("revenue grouped by country", query.SurfaceForm);
            QuestionInspector inspector = engine.QuestionInspector(query);

            Referent country = inspector.GroupByReferents.Single();
            DataTable byCountry = engine.Execute(inspector.Report(country), true, false).Tables.Cast<DataTable>().Single();
            Assert.Equal(new[] { "country_wp_2_dr_/Country ID", "country_wp_2_dr_/Count", "country_wp_2_dr_/Country Name", "default agg_wp_0_dr_/Count" }, ColumnNames(byCountry));
            Assert.Equal(DbColumnNames(inspector.ReportColumns(country)), ColumnNames(byCountry));
            Assert.Equal(new[] { "France 321", "Germany 665", "USA 1178" },
                byCountry.Rows.Cast<DataRow>().Select(r => r["country_wp_2_dr_/Country Name"] + " " + Convert.ToDecimal(r["default agg_wp_0_dr_/Count"])).OrderBy(s => s).ToArray());

            DataTable total = engine.Execute(inspector.Report(inspector.GrandTotalReferent), true, false).Tables.Cast<DataTable>().Single();
            Assert.Equal(new[] { "default agg_wp_0_dr_/Count" }, ColumnNames(total));
            Assert.Equal(2164m, Convert.ToDecimal(total.Rows.Cast<DataRow>().Single()[0]));

            // Each month of a year is a group of its own.
            inspector = engine.QuestionInspector(EngineFixture.Question(engine, "revenue", "grouped by month"));
            DataTable byMonth = engine.Execute(inspector.Report(inspector.GroupByReferents.Single()), true, false).Tables.Cast<DataTable>().Single();
            Assert.Equal(new[] { "1997 1 285", "1997 2 380", "1997 3 321", "1997 4 228", "1998 1 950" },
                byMonth.Rows.Cast<DataRow>().Select(r => r["month_wp_2_dr_/Year ID"] + " " + r["month_wp_2_dr_/Month"] + " " + Convert.ToDecimal(r["default agg_wp_0_dr_/Count"])).OrderBy(s => s).ToArray());
        }

        /// <summary>
        /// A drill on the revenue of a country row, as Service.ApplyRowDrillDown drills it: the
        /// inspector over the child level groups also by the order lines aggregated there, and,
        /// constrained to the clicked country, lists the rows behind its revenue. A column that
        /// aggregates no child level gives no drill.
        /// </summary>
        [Fact]
        public void DrillOnRevenueListsTheOrderLinesOfTheClickedCountry()
        {
            Engine engine = m_engines.NWindsEngine;
            QuestionInspector inspector = engine.QuestionInspector(EngineFixture.Question(engine, "revenue", "grouped by country"));
            Referent country = inspector.GroupByReferents.Single();
            Referent revenue = inspector.ReportColumns(country).Single(c => c.IsOfKind(ColumnKindEnum.PlottableStat)).Referent;
            Assert.Null(inspector.DrillDown(country, country));

            QuestionInspector drilled = inspector.DrillDown(country, revenue);
            Referent orderLine = drilled.GroupByReferents.Last();
            Assert.Equal(new[] { country, orderLine }, drilled.GroupByReferents.ToArray());
            drilled.AddColumnValueConstraint(country, new Dictionary<string, object> { { "Country ID", "USA" } });
            string[] usaLines = { "10251 Chang 228", "10252 Chef Anton's Cajun Seasoning 110", "10252 Queso Cabrales 840" };
            foreach (Referent view in new[] { drilled.TopicReferent, orderLine })
            {
                DataTable rows = engine.Execute(drilled.Report(view), true, false).Tables.Cast<DataTable>().Single();
                Assert.Equal(usaLines, rows.Rows.Cast<DataRow>().Select(r => r["revenue_wp_0_dr_/Order ID"] + " " +
                    r["revenue_wp_0_dr_/Product Name"] + " " + Convert.ToDecimal(r["revenue_wp_0_dr_/Count"])).OrderBy(l => l).ToArray());
            }
        }

        /// <summary>
        /// FoodMart's "revenue for each city" goes to the OLAP server as one statement over the
        /// Sales cube: the store city level on the rows, the Store Sales measure and one calculated
        /// member per report column; the answer has the report's columns.
        /// </summary>
        [Fact]
        public void FoodMartSendsMDXForRevenueForEachCity()
        {
            Engine engine = m_engines.FoodMartEngine;
            ReparsingQuery query = EngineFixture.Question(engine, "revenue", null, null, "city");
            Assert.Equal("revenue and [measure] for each city [that] group by [grouping] limit to [time period]", query.SurfaceForm);
            Report report = engine.StraightAggregateAnswer(query);

            DataSet answer = null;
            string statement = m_engines.OlapStatements(() => answer = engine.Execute(report, true, false)).Single();

            string[] columns = { "city_wp_4_dr_/City ID", "city_wp_4_dr_/Country", "city_wp_4_dr_/State", "city_wp_4_dr_/City", "city_wp_4_dr_/Count", "default agg_wp_0_dr_/Count" };
            Assert.Equal(columns, DbColumnNames(report.ReportColumns));
            Assert.Equal(columns, ColumnNames(answer.Tables.Cast<DataTable>().Single()));
            Assert.Contains("MEMBER [Measures].[city_wp_4_dr_/City] AS 'CStr((Ancestor(([Store].CurrentMember), [Store].[Store City])))'", statement);
            Assert.Contains("MEMBER [Measures].[default agg_wp_0_dr_/Count] AS '[Measures].[Store Sales].Value', FORMAT_STRING=\"$0,000.00\"", statement);
            Assert.Contains("{" + string.Join(", ", columns.Select(c => "[Measures].[" + c + "]")) + "} ON COLUMNS", statement);
            Assert.StartsWith("Filter(([Store].[Store City].Members), ", statement.Split('\n').Single(l => l.EndsWith("ON ROWS ")));
            Assert.EndsWith("FROM [Sales]", statement.TrimEnd());
        }

        /// <summary>
        /// CallCentre's "talk time for each agent": the agent level of the agent hierarchy on the
        /// rows, the agent's names read as member properties, Talk_Time as the measure.
        /// </summary>
        [Fact]
        public void CallCentreSendsMDXForTalkTimeForEachAgent()
        {
            Engine engine = m_engines.CallCentreEngine;
            ReparsingQuery query = EngineFixture.Question(engine, "talk time", null, null, "agent");
            Assert.Equal("talk time and [measure] for each agent [that] group by [grouping] limit to [time period]", query.SurfaceForm);
            Report report = engine.StraightAggregateAnswer(query);

            DataSet answer = null;
            string statement = m_engines.OlapStatements(() => answer = engine.Execute(report, true, false)).Single();

            string[] columns = { "agent_wp_4_dr_/Agent ID", "agent_wp_4_dr_/Count", "agent_wp_4_dr_/Agent First Name", "agent_wp_4_dr_/Agent Last Name", "default agg_wp_0_dr_/Count" };
            Assert.Equal(columns, DbColumnNames(report.ReportColumns));
            Assert.Equal(columns, ColumnNames(answer.Tables.Cast<DataTable>().Single()));
            Assert.Contains("MEMBER [Measures].[agent_wp_4_dr_/Agent First Name] AS '(Ancestor(([Dim_Agent.Agent_hierarchy].CurrentMember), [Dim_Agent.Agent_hierarchy].[Agent])).Properties(\"First Name\")'", statement);
            Assert.Contains("MEMBER [Measures].[default agg_wp_0_dr_/Count] AS '[Measures].[Talk_Time].Value'", statement);
            Assert.Contains("{" + string.Join(", ", columns.Select(c => "[Measures].[" + c + "]")) + "} ON COLUMNS", statement);
            Assert.StartsWith("Filter(([Dim_Agent.Agent_hierarchy].[Agent].Members), ", statement.Split('\n').Single(l => l.EndsWith("ON ROWS ")));
            Assert.EndsWith("FROM [DailyAgentPerformanceDomain]", statement.TrimEnd());

            // The calls answered by each agent are the Calls_Answered measure, not one per agent.
            query = EngineFixture.Question(engine, "calls", null, null, "agent");
            statement = m_engines.OlapStatements(() => engine.Execute(engine.StraightAggregateAnswer(query), true, false)).Single();
            Assert.Contains("MEMBER [Measures].[default agg_wp_0_dr_/Count] AS '[Measures].[Calls_Answered].Value'", statement);
        }

        /// <summary>
        /// A model built from the OLAP server's Sales cube, as ConfigService.CreateModelFromServer
        /// builds it (cube file, then model file beside it), is run by XmlSetup: "store sales
        /// grouped by country" is sent in the Analysis Services dialect, the label read by CStr.
        /// </summary>
        [Fact]
        public void ModelFromServerCubeIsAskedInAnalysisServicesMDX()
        {
            string dir = Path.Combine(Path.GetTempPath(), "engine-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string cubePath = Path.Combine(dir, "Sales" + Cube.CUBE_EXTENSION);
                Jalrelix.CubeModelBuilder.MSCubeModelBuilder.CreateCubeFile("127.0.0.1", "Sample", "Sales", cubePath);
                Model built = ModelBuilder.Create(Cube.Load(cubePath));
                built.Name = "Sales";
                built.Save(Path.Combine(dir, "Sales" + Model.MODEL_EXTENSION));
                Engine engine = new XmlSetup(Model.Load(Path.Combine(dir, "Sales" + Model.MODEL_EXTENSION)));

                ReparsingQuery query = EngineFixture.Question(engine, "store sales", null, "country");
                Assert.Equal("store sales grouped by country", query.SurfaceForm);
                QuestionInspector inspector = engine.QuestionInspector(query);
                Report report = inspector.Report(inspector.GroupByReferents.Single());
                string statement = m_engines.OlapStatements(() => engine.Execute(report, true, false)).Single();
                Assert.Contains("MEMBER [Measures].[country_wp_2_dr_/Country] AS 'CStr((Ancestor(([Store].CurrentMember), [Store].[Country])))'", statement);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// CallCentre has two "call" measures, one related to agents and one to applications; only
        /// the one related to the report's grouping is offered, next to talk time, which is related
        /// to both. Applying them adds one column per measure.
        /// </summary>
        [Fact]
        public void MeasureAdderOffersMeasuresRelatedToTheGrouping()
        {
            EngineFixture.CallCentre engine = m_engines.CallCentreEngine;
            Report byAgent = engine.StraightAggregateAnswer(EngineFixture.Question(engine, "talk time", null, null, "agent"));
            Report byApplication = engine.StraightAggregateAnswer(EngineFixture.Question(engine, "talk time", null, null, "application"));
            Entity agent = engine.DomainModel.Entities.Single(e => e.Noun == "agent");
            Entity application = engine.DomainModel.Entities.Single(e => e.Noun == "application");

            List<Entity> agentMeasures = new MeasureAdder(byAgent, engine.DomainModel.Entities).Measures.ToList();
            List<Entity> applicationMeasures = new MeasureAdder(byApplication, engine.DomainModel.Entities).Measures.ToList();
            Assert.Equal(new[] { "call", "talk time" }, agentMeasures.Select(e => e.Noun).ToArray());
            Assert.Equal(new[] { "call", "talk time" }, applicationMeasures.Select(e => e.Noun).ToArray());
            Assert.NotNull(agentMeasures[0].FindGroupByRelation(agent));
            Assert.Null(agentMeasures[0].FindGroupByRelation(application));
            Assert.NotNull(applicationMeasures[0].FindGroupByRelation(application));
            Assert.Same(agentMeasures[1], applicationMeasures[1]);

            Report extended = new MeasureAdder(byAgent, engine.DomainModel.Entities).ApplyMeasures(agentMeasures);
            Assert.Equal(new[] { "Agent ID", "Agent Count", "Agent First Name", "Agent Last Name", "Talk Time", "Calls Answered", "Talk Time" },
                extended.ReportColumns.Select(c => c.Title).ToArray());
        }

        /// <summary>
        /// The report definition of "revenue grouped by country" (as the web part makes it from the
        /// structured report) names the executor's data provider and connection, holds the query
        /// the executor builds for the same terms, and one field per term.
        /// </summary>
        [Fact]
        public void ReportDefinitionHoldsTheExecutorsQueryAndTheQuestionsFields()
        {
            Engine engine = m_engines.NWindsEngine;
            ReparsingQuery query = EngineFixture.Question(engine, "revenue", "grouped by country");
            ReportLevel reportLevel = new ReportStructureAnalyzer().Analyze(engine.StraightAggregateAnswer(query));
            StructuredReport structuredReport = new StructuredReportBuilder(reportLevel, query.ReportTitle).StructuredReport;
            List<ReferentFunctionTerm> terms = structuredReport.ReferentFunctionTerms().ToList();
            // The terms' order follows hash order of the domain's entities, which differs between
            // runs; the query's columns and the fields follow the same order.
            Assert.Equal(new[] { "country_wp_2_dr_/Country ID", "default agg_wp_0_dr_/Count" }, terms.Select(t => t.ToString()).OrderBy(t => t).ToArray());

            MemoryStream stream = new MemoryStream();
            new MSRDLGenerator(structuredReport, engine.Executor).Generate(stream);
            XDocument rdl = XDocument.Load(new MemoryStream(stream.ToArray()));
            XNamespace ns = rdl.Root.Name.Namespace;

            Assert.Equal("MySQL", rdl.Descendants(ns + "DataProvider").Single().Value);
            Assert.Equal("Data Source=localhost;Initial Catalog=Northwind;User ID=sa;Password=<password>;", rdl.Descendants(ns + "ConnectString").Single().Value);
            string sql = engine.Executor.BuildQuery(new DbQuerySpec(structuredReport.Formula, terms)).QueryString;
            Assert.StartsWith("SELECT " + string.Join(", ", terms.Select(t => "`t11`.`" + t + "` as `" + t + "`")) + "\n", sql);
            Assert.Equal(sql, rdl.Descendants(ns + "CommandText").Single().Value);
            Assert.Equal(terms.Select(t => t.ToString().Replace(' ', '_').Replace('/', '_')).ToArray(),
                rdl.Descendants(ns + "Field").Select(f => f.Attribute("Name").Value).ToArray());
            Assert.Contains("UniqueName=\"[Measures].[country_wp_2_dr_/Country ID]\"", rdl.Descendants(ns + "Field").Single(f => f.Attribute("Name").Value == "country_wp_2_dr__Country_ID").Element(ns + "DataField").Value);
            Assert.Equal("revenue grouped by country", rdl.Descendants(ns + "Textbox").First().Element(ns + "Value").Value);
        }

        #endregion Jobs

        #region Rules

        /// <summary>
        /// An OLE DB Provider naming SQL Server selects SQL Server's SQL ([quoted] names) and
        /// SqlClient, and the keyword is dropped from the connection string; any other string is
        /// MySQL (`quoted` names). Checked on the query text alone: no SQL Server runs here.
        /// </summary>
        [Fact]
        public void ConnectionStringSelectsTheSQLDialect()
        {
            EngineFixture.NWinds engine = m_engines.NWindsEngine;
            Report report = engine.StraightAggregateAnswer(EngineFixture.Question(engine, "revenue", "grouped by country"));
            DbQuerySpec spec = new QuerySpecificationBuilder(report, true, false).RawQuerySpec;

            RelAlgReportExecutor sqlServer = new RelAlgReportExecutor(engine.RelAlgMapping, "Provider=SQLOLEDB;Data Source=localhost;Initial Catalog=Northwind;User ID=sa;Password=pw");
            Assert.Equal("SQL", sqlServer.ConnectionType());
            Assert.Equal("data source=localhost;initial catalog=Northwind;user id=sa;password=pw", sqlServer.ConnectionString());
            string serverSql = sqlServer.BuildQuery(spec).QueryString;
            Assert.Contains("FROM [Customers] AS [t1]", serverSql);
            Assert.Contains("INNER JOIN (([Order Details] AS [t3]", serverSql);
            Assert.DoesNotContain("`", serverSql);

            Assert.Equal("MySQL", engine.Executor.ConnectionType());
            string mySql = engine.Executor.BuildQuery(spec).QueryString;
            Assert.Contains("FROM `Customers` AS `t1`", mySql);
            Assert.Contains("INNER JOIN ((`Order Details` AS `t3`", mySql);
            Assert.DoesNotContain("[", mySql);
        }

        /// <summary>
        /// "last month" in CallCentre: the calendar convertor gives year, month and day of a moment
        /// shifted by whole months (for fixed dates, and with a fiscal year starting in July), and
        /// the question "talk time ... limit to last month" (offered at the time-period position,
        /// not as a grouping) sends a statement that limits the month level to last month's
        /// member, counted from now because the factory reads the clock, without months on rows.
        /// </summary>
        [Fact]
        public void LastMonthIsTheMonthMemberBeforeNow()
        {
            FiscalYearTimeConvertor calendar = new FiscalYearTimeConvertor(new[] { TimeLevelEnum.Year, TimeLevelEnum.Month, TimeLevelEnum.Day }, 1);
            Assert.Equal(new[] { 2024, 2, 29 }, calendar.DateTimeToLevelValues(calendar.Shift(new DateTime(2024, 3, 31), 1, -1)).ToArray());
            Assert.Equal(new[] { 2023, 12, 10 }, calendar.DateTimeToLevelValues(calendar.Shift(new DateTime(2024, 1, 10), 1, -1)).ToArray());
            FiscalYearTimeConvertor fiscal = new FiscalYearTimeConvertor(new[] { TimeLevelEnum.Year, TimeLevelEnum.Quarter, TimeLevelEnum.Month }, 7);
            Assert.Equal(new[] { 2024, 3, 3 }, fiscal.DateTimeToLevelValues(new DateTime(2024, 3, 15)).ToArray());
            Assert.Equal(new[] { 2025, 1, 1 }, fiscal.DateTimeToLevelValues(fiscal.Shift(new DateTime(2024, 8, 1), 2, -1)).ToArray());

            Engine engine = m_engines.CallCentreEngine;
            ReparsingQuery query = EngineFixture.Question(engine, "talk time", null, null, null, null, "last month");
            Assert.Equal("talk time and [measure] for each [grouping] limit to last month", query.SurfaceForm);
            Report report = engine.StraightAggregateAnswer(query);
            DateTime before = DateTime.Now;
            string statement = m_engines.OlapStatements(() => engine.Execute(report, true, false)).Single();
            DateTime lastMonth = before.AddMonths(-1);
            Assert.Contains("([Dim_Time.Date].[Month].Members))), (([Dim_Time.Date].[Month].CurrentMember) IS [Dim_Time.Date].[Year].&[" + lastMonth.Year + "].&[" + lastMonth.Month + "]))", statement);
            Assert.DoesNotContain("ON ROWS", statement);
        }

        #endregion Rules
    }
}

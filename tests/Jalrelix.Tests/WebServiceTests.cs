using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using Xunit;

namespace Jalrelix.Tests
{
    /// <summary>
    /// Service.asmx (014) of the started web application (web/start.sh), called over SOAP 1.1 as a
    /// client calls it, on the sample model of web/App_Data: the licence check, building a question
    /// from the menus, instance selection, the result views with selection and drill-downs, and the
    /// reports (preview through the viewer page, publishing to the report server stand-in). The OLAP
    /// stand-in answers no rows and logs each MDX statement to App_Data/Jalrelix.log, which is how
    /// the tests see the statement a question makes.
    /// </summary>
    [Collection("WebApp")]
    public class WebServiceTests
    {
        private static readonly string BaseUrl =
            (Environment.GetEnvironmentVariable("JALRELIX_URL") ?? "http://127.0.0.1:8089").TrimEnd('/');

        private const string QueryNs = "http://querytool.example/";
        private const string XsiNs = "http://www.w3.org/2001/XMLSchema-instance";

        private static readonly XmlNamespaceManager Ns = CreateNamespaces();

        #region SOAP

        private static XmlNamespaceManager CreateNamespaces()
        {
            XmlNamespaceManager ns = new XmlNamespaceManager(new NameTable());
            ns.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");
            ns.AddNamespace("q", QueryNs);
            return ns;
        }

        /// <summary>
        /// Posts one SOAP 1.1 call to Service.asmx with the given parameter elements and answers the
        /// whole answer document. Every answer, a fault included, must come with HTTP 200.
        /// </summary>
        private static XmlDocument Call(string method, string parameters, string service = "/Service.asmx", string serviceNs = QueryNs)
        {
            string envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"" + XsiNs + "\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                "<soap:Body><" + method + " xmlns=\"" + serviceNs + "\">" + parameters + "</" + method + "></soap:Body></soap:Envelope>";
            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(BaseUrl + service);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Headers.Add("SOAPAction", "\"" + serviceNs + method + "\"");
            byte[] body = Encoding.UTF8.GetBytes(envelope);
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            using (HttpWebResponse response = (HttpWebResponse) request.GetResponse())
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                XmlDocument answer = new XmlDocument();
                answer.Load(response.GetResponseStream());
                return answer;
            }
        }

        /// <summary>
        /// The &lt;Method&gt;Result element of an answer that must not be a fault.
        /// </summary>
        private static XmlElement Result(XmlDocument answer, string method)
        {
            XmlNode fault = answer.SelectSingleNode("//soap:Fault/faultstring", Ns);
            Assert.True(fault == null, method + " answered a fault: " + (fault == null ? "" : fault.InnerText));
            return (XmlElement) answer.SelectSingleNode("//q:" + method + "Result", Ns);
        }

        private static XmlElement Call(string method, string session, string parameters)
        {
            return Result(Call(method, "<sessionData>" + session + "</sessionData>" + parameters), method);
        }

        private static string Text(XmlNode node, string path)
        {
            return node.SelectSingleNode(path, Ns).InnerText;
        }

        private static string[] Texts(XmlNode node, string path)
        {
            return node.SelectNodes(path, Ns).Cast<XmlNode>().Select(n => n.InnerText).ToArray();
        }

        /// <summary>
        /// The edit position, the surface forms before and after it, and the menu of a QueryData.
        /// </summary>
        private static string State(XmlElement queryData)
        {
            return Text(queryData, "q:EditPosition") + "|" + Text(queryData, "q:BeforeSurfaceForm") + "|" + Text(queryData, "q:AfterSurfaceForm");
        }

        private static string[] Menu(XmlElement queryData)
        {
            return Texts(queryData, "q:QueryModifications/q:QueryModificationData/q:AdjustedReplacementSurfaceForm");
        }

        /// <summary>
        /// A new question (GetQueryData with forceInit); answers its QueryData.
        /// </summary>
        private static XmlElement NewQuestion()
        {
            return Call("GetQueryData", "", "<forceInit>true</forceInit>");
        }

        /// <summary>
        /// Applies the offered modification whose replacement reads as given, sent back as it came.
        /// </summary>
        private static XmlElement Pick(XmlElement queryData, string replacement)
        {
            XmlNode modification = queryData.SelectNodes("q:QueryModifications/q:QueryModificationData", Ns).Cast<XmlNode>()
                .Single(m => Text(m, "q:AdjustedReplacementSurfaceForm") == replacement);
            return Call("ApplyModification", Text(queryData, "q:Session"), "<queryModification>" + modification.InnerXml + "</queryModification>");
        }

        /// <summary>
        /// The session of the question "sale amounts grouped by country".
        /// </summary>
        private static string SalesByCountry()
        {
            XmlElement queryData = Pick(Pick(NewQuestion(), "sale amounts"), "grouped by country");
            Assert.Equal("3|sale amounts grouped by country|", State(queryData));
            return Text(queryData, "q:Session");
        }

        #endregion

        #region Application files

        /// <summary>
        /// The web application's folder: JALRELIX_WEB_DIR, else the web/ folder above the tests.
        /// </summary>
        private static string WebDir()
        {
            string dir = Environment.GetEnvironmentVariable("JALRELIX_WEB_DIR");
            for (DirectoryInfo up = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir == null && up != null; up = up.Parent)
            {
                if (File.Exists(Path.Combine(up.FullName, "web", "Service.asmx")))
                {
                    dir = Path.Combine(up.FullName, "web");
                }
            }
            Assert.True(dir != null, "The web application's folder was not found; set JALRELIX_WEB_DIR.");
            return dir;
        }

        private static string LogPath()
        {
            return Path.Combine(WebDir(), "App_Data", "Jalrelix.log");
        }

        private static long LogLength()
        {
            return File.Exists(LogPath()) ? new FileInfo(LogPath()).Length : 0;
        }

        /// <summary>
        /// What the application logged since the log had the given length (the MDX statements).
        /// </summary>
        private static string LogSince(long length)
        {
            using (FileStream stream = new FileStream(LogPath(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (StreamReader reader = new StreamReader(stream))
            {
                stream.Seek(length, SeekOrigin.Begin);
                return reader.ReadToEnd();
            }
        }

        private static string Get(string url)
        {
            using (WebClient client = new WebClient())
            {
                return client.DownloadString(url);
            }
        }

        #endregion

        [Fact]
        public void LicenseInfoWithoutLicenceFileIsFaultAnsweredWith200()
        {
            XmlDocument answer = Call("GetLicenseInfo", "");
            Assert.Contains("No licence file was found (license.txt): the application is not licensed.",
                Text(answer, "//soap:Fault/faultstring"));
        }

        [Fact]
        public void QuestionIsBuiltFromMenusAndSessionCarriesIt()
        {
            XmlElement queryData = NewQuestion();
            string session = Text(queryData, "q:Session");
            Assert.Equal("0||[thing or measure such that...] grouped by [thing...]", State(queryData));
            Assert.Equal(new[] { "categories", "countries", "customers", "orders", "products", "sale amounts" }, Menu(queryData));

            queryData = Pick(queryData, "sale amounts");
            Assert.Equal(session, Text(queryData, "q:Session"));
            Assert.Equal("1|sale amounts|grouped by [thing...]", State(queryData));
            Assert.Equal(new[] { "grouped by category", "grouped by country", "grouped by customer", "grouped by product" }, Menu(queryData));

            // Back one word and forward again: the words stay, only the edit position moves.
            Assert.Equal("0||sale amounts grouped by [thing...]", State(Call("RemoveWord", session, "")));
            Assert.Equal("1|sale amounts|grouped by [thing...]", State(Call("AddWord", session, "")));

            // The session string alone brings the question back.
            queryData = Call("GetQueryData", session, "<forceInit>false</forceInit>");
            Assert.Equal("1|sale amounts|grouped by [thing...]", State(queryData));
            Assert.Equal(session, Text(queryData, "q:Session"));
        }

        [Fact]
        public void QueryParameterOfAWordIsSetAndShownInTheQuestion()
        {
            // Words with an "N" parameter are determiners of the object of a relative clause, so a
            // client first gives the order measure a verb with a subject and an object (the verb
            // entities of the cube get their relations rebuilt when the model is loaded, the
            // measure keeps them). The model file is put back as it was afterwards.
            const string ConfigNs = "http://nli-config.example/";
            string modelPath = Path.Combine(WebDir(), "App_Data", "Sample.mdl");
            byte[] model = File.ReadAllBytes(modelPath);
            try
            {
                XmlElement orders = Call("GetModel", "<filename>Sample.mdl</filename>", "/ConfigService.asmx", ConfigNs)
                    .GetElementsByTagName("Entity", ConfigNs).Cast<XmlElement>().Single(e => e.GetAttribute("Name") == "[Measure].[order count]");
                orders.SetAttribute("Verb", "buy");
                foreach (string[] relation in new[] { new[] { "buyer", "[Customer].[Customer]", "One", "Subject" }, new[] { "bought", "[Product].[Product]", "Zero", "Object" } })
                {
                    XmlElement element = (XmlElement) orders["Relations", ConfigNs].AppendChild(orders.OwnerDocument.CreateElement("Relation", ConfigNs));
                    element.SetAttribute("Name", relation[0]);
                    element.SetAttribute("relatedTo", relation[1]);
                    element.SetAttribute("From", relation[2]);
                    element.SetAttribute("To", "Zero");
                    element.SetAttribute("SyntaticRole", relation[3]);
                    element.SetAttribute("RelationCategory", "GroupBy");
                }
                XmlDocument answer = Call("UpdateModel", "<modelName>Sample.mdl</modelName><entities>" + orders.OuterXml + "</entities>", "/ConfigService.asmx", ConfigNs);
                Assert.Null(answer.SelectSingleNode("//soap:Fault", Ns));

                XmlElement queryData = Pick(Pick(NewQuestion(), "customers"), "that bought");
                Assert.Equal("3|customers that bought|[some...] products grouped by [thing...]", State(queryData));
                Assert.Contains("more than [10...]", Menu(queryData));
                Assert.Contains("one of [5...] highest", Menu(queryData));

                // The picked word asks for its parameter, offered with its default.
                queryData = Pick(queryData, "more than [10...]");
                Assert.Equal("5|customers that bought more than [10...]|products grouped by [thing...]", State(queryData));
                Assert.Equal("true", Text(queryData, "q:ShouldUserSelectParameters"));
                Assert.Equal(new[] { "N", "Integer", "10" }, Texts(queryData, "q:Parameters/q:SimpleExpressionData/*[self::q:Title or self::q:DataType or self::q:IntValue]"));

                // The value set takes the place of the default in the question, and the edit
                // position moves on past the word.
                queryData = Call("SetQueryParameters", Text(queryData, "q:Session"),
                    "<queryParameters><SimpleExpressionData><Title>N</Title><ColumnName>N</ColumnName><OperatorType>EqualTo</OperatorType>" +
                    "<DataType>Integer</DataType><StringValue /><IntValue>3</IntValue><DoubleValue>0</DoubleValue><DateValue>0001-01-01T00:00:00</DateValue>" +
                    "</SimpleExpressionData></queryParameters>");
                Assert.Equal("6|customers that bought more than 3 products|grouped by [thing...]", State(queryData));
                Assert.Equal("false", Text(queryData, "q:ShouldUserSelectParameters"));

                // The counts compare with an empty count read as 0: more than 3, and "no" as at most 0.
                long log = LogLength();
                Call("GetResultData", Text(queryData, "q:Session"), "");
                Assert.Contains("[Measures].[Order Count].Value), 1) > CoalesceEmpty(3, 0)), 1)'", LogSince(log));
                queryData = Pick(Pick(Pick(NewQuestion(), "customers"), "that bought"), "no");
                Assert.Equal("5|customers that bought no products|grouped by [thing...]", State(queryData));
                log = LogLength();
                Call("GetResultData", Text(queryData, "q:Session"), "");
                Assert.Contains("CoalesceEmpty(Aggregate(Filter(CrossJoin([Customer].CurrentMember.Members, Union([Product].CurrentMember, [Product].[Product])), " +
                    "0 <= [Measures].[Order Count].Value), 1), 0) <= 0), 1)'", LogSince(log));

                // The relative words compare each customer's count with one aggregated over the
                // customers, counted over the same products: the highest and the average.
                const string Count = "Aggregate(Filter(CrossJoin([Customer].CurrentMember.Members, Union([Product].CurrentMember, [Product].[Product])), 0 <= [Measures].[Order Count].Value), 1)";
                queryData = Pick(Pick(Pick(NewQuestion(), "customers"), "that bought"), "the highest");
                log = LogLength();
                Call("GetResultData", Text(queryData, "q:Session"), "");
                string highest = LogSince(log);
                Assert.Contains("CoalesceEmpty(" + Count + ", 0) = CoalesceEmpty([Measures].[default quant_wp_3_dr_Count_r/Count].Value, 0)), 1)'", highest);
                Assert.Contains("AS 'Max(CrossJoin([Customer].[Customer].Members, [Product].CurrentMember.Members), CoalesceEmpty(" + Count + ", 0))'", highest);
                queryData = Pick(Pick(Pick(NewQuestion(), "customers"), "that bought"), "less than average");
                log = LogLength();
                Call("GetResultData", Text(queryData, "q:Session"), "");
                Assert.Contains("AS 'Avg(CrossJoin([Customer].[Customer].Members, [Product].CurrentMember.Members), " + Count + ")'", LogSince(log));
            }
            finally
            {
                File.WriteAllBytes(modelPath, model);
            }
        }

        [Fact]
        public void InstancesAreListedFilteredAndSelected()
        {
            XmlElement queryData = Pick(NewQuestion(), "customers");
            string session = Text(queryData, "q:Session");
            Assert.Equal("true", Text(queryData, "q:CanUserSetInstanceFilter"));

            long log = LogLength();
            XmlElement selection = Call("GetInstanceSelection", session, "");
            Assert.Equal(new[] { "Customer" }, Texts(selection, "q:ParameterData/q:Parameters/q:SimpleExpressionData/q:Title"));
            Assert.Equal("ParameterNotUsed", Text(selection, "q:ParameterData/q:Parameters/q:SimpleExpressionData/q:OperatorType"));
            Assert.Equal(new[] { "Customer ID", "Customer", "Customer Count" }, Texts(selection, "q:List/q:Details/q:Table/q:Columns/q:ColumnDefinitionData/q:Header"));
            Assert.Contains("[Customer].[Customer].Members ON ROWS", LogSince(log));

            string filter = "<ParameterData><Parameters><SimpleExpressionData><Title>Customer</Title><ColumnName>Customer</ColumnName>" +
                "<OperatorType>EqualTo</OperatorType><DataType>String</DataType><StringValue>Smith</StringValue>" +
                "<IntValue>0</IntValue><DoubleValue>0</DoubleValue><DateValue>0001-01-01T00:00:00</DateValue></SimpleExpressionData></Parameters></ParameterData>";
            log = LogLength();
            selection = Call("RefreshInstanceSelection", session, "<instanceSelection>" + filter + "<Entity>entity</Entity></instanceSelection>");
            Assert.Equal("EqualTo", Text(selection, "q:ParameterData/q:Parameters/q:SimpleExpressionData/q:OperatorType"));
            Assert.Contains("Filter([Customer].[Customer].Members, Cast([Measures].[Instance_wp_0_dr_/Customer].Value AS STRING) = Cast(\"Smith\" AS STRING)) ON ROWS",
                LogSince(log));

            // The client fills in the listed row it selects (the stand-in answers none).
            XmlElement list = (XmlElement) selection.SelectSingleNode("q:List", Ns);
            AddSelectedRow(list.SelectSingleNode("q:Details/q:Table", Ns),
                new object[] { "[Customer].[Customer].&[42]", "Smith", 1 });
            queryData = Call("SetInstanceSelection", session,
                "<instanceSelection>" + filter + "<List>" + list.InnerXml + "</List><Entity>entity</Entity></instanceSelection>");
            Assert.Equal("1|Smith whose customer is Smith|grouped by [thing...]", State(queryData));

            // The word keeps its filter for the next instance selection.
            selection = Call("GetInstanceSelection", session, "");
            Assert.Equal("Smith", Text(selection, "q:ParameterData/q:Parameters/q:SimpleExpressionData/q:StringValue"));
        }

        /// <summary>
        /// Adds a row of the given values to a result table and selects it, as a client does.
        /// </summary>
        private static void AddSelectedRow(XmlNode table, object[] values)
        {
            XmlDocument document = table.OwnerDocument;
            XmlElement items = document.CreateElement("Items", QueryNs);
            for (int i = 0; i < values.Length; i++)
            {
                XmlElement item = document.CreateElement("ItemData", QueryNs);
                item.AppendChild(document.CreateElement("Idx", QueryNs)).InnerText = i.ToString();
                XmlElement value = (XmlElement) item.AppendChild(document.CreateElement("Value", QueryNs));
                value.SetAttribute("type", XsiNs, values[i] is int ? "xsd:int" : values[i] is double ? "xsd:double" : "xsd:string");
                value.InnerText = Convert.ToString(values[i], System.Globalization.CultureInfo.InvariantCulture);
                item.AppendChild(document.CreateElement("FormattedValue", QueryNs)).InnerText = value.InnerText;
                items.AppendChild(item);
            }
            table.SelectSingleNode("q:Rows", Ns).AppendChild(document.CreateElement("RowData", QueryNs)).AppendChild(items);
            table.SelectSingleNode("q:SelectedIndexes", Ns).AppendChild(document.CreateElement("int", QueryNs)).InnerText = "0";
        }

        private static readonly string[] SalesByCountryColumns =
            { "country_wp_2_dr_/Country ID", "country_wp_2_dr_/Country", "country_wp_2_dr_/Count", "default agg_wp_0_dr_/Count" };

        /// <summary>
        /// The views of a ResultData: index and column names of each group-by view, the totals and
        /// the details.
        /// </summary>
        private static string[] Views(XmlElement result)
        {
            return result.SelectNodes("q:GroupBys/q:ViewData | q:Totals | q:Details", Ns).Cast<XmlNode>()
                .Select(v => v.LocalName + " " + Text(v, "q:Index") + ": " + string.Join(", ", Texts(v, "q:Table/q:Columns/q:ColumnDefinitionData/q:ColumnName")))
                .ToArray();
        }

        [Fact]
        public void ResultHasQuestionViewsAndTakesSelectionAndDrillDowns()
        {
            string session = SalesByCountry();
            long log = LogLength();
            XmlElement result = Call("GetResultData", session, "");
            string[] views =
            {
                "Totals 1: default agg_wp_0_dr_/Count",
                "Details 2: " + string.Join(", ", SalesByCountryColumns),
                "ViewData 0: " + string.Join(", ", SalesByCountryColumns),
            };
            Assert.Equal(views, Views(result));
            Assert.Equal(new[] { "Country ID", "Country", "Country Count", "Sales Amount" },
                Texts(result, "q:GroupBys/q:ViewData/q:Table/q:Columns/q:ColumnDefinitionData/q:Header"));
            // The client shows the country's name and the aggregated amount; ids and counts stay hidden.
            Assert.Equal(new[] { "Country", "Sales Amount" },
                Texts(result, "q:GroupBys/q:ViewData/q:Table/q:Columns/q:ColumnDefinitionData[q:Visible='true']/q:Header"));
            Assert.Empty(result.SelectNodes(".//q:RowData", Ns));
            Assert.Equal(session, Text(result, "q:Session"));
            // The group-by view's statement: the country level on rows and the sales amount measure.
            string mdx = LogSince(log);
            Assert.Contains("MEMBER [Measures].[country_wp_2_dr_/Country ID] AS 'Ancestor([Customer].CurrentMember, [Customer].[Country]).UniqueName'", mdx);
            Assert.Contains("MEMBER [Measures].[default agg_wp_0_dr_/Count] AS '[Measures].[Sales Amount].Value', FORMAT_STRING=\"#,##0.00\"", mdx);
            Assert.Contains("[Customer].[Country].Members ON ROWS", mdx);

            // The descriptor is the result with one country row the client filled in and selected.
            result.RemoveChild(result.SelectSingleNode("q:Session", Ns));
            AddSelectedRow(result.SelectSingleNode("q:GroupBys/q:ViewData/q:Table", Ns),
                new object[] { "[Customer].[Country].&[France]", "France", 1, 1250.5 });
            string descriptor = "<descriptor>" + result.InnerXml + "</descriptor>";

            log = LogLength();
            XmlElement selected = Call("ApplySelection", session, descriptor + "<groupByIndex>0</groupByIndex>");
            // The selected country constrains the statement, and the totals show its group.
            Assert.Contains("Filter([Customer].[Country].Members, Cast([Measures].[country_wp_2_dr_/Country ID].Value AS STRING) = Cast(\"[Customer].[Country].&[France]\" AS STRING)) ON ROWS", LogSince(log));
            views[0] = "Totals 1: " + string.Join(", ", SalesByCountryColumns);
            Assert.Equal(views, Views(selected));
            Assert.Equal(session, Text(selected, "q:Session"));

            // Country is no column that can be drilled into, so its drill-down answers the views
            // of the question again.
            Assert.Equal(new[] { "false", "false", "false", "true" }, Texts(result, "q:GroupBys/q:ViewData/q:Table/q:Columns/q:ColumnDefinitionData/q:CanDrillDown"));
            XmlElement drilled = Call("ApplyColumnDrillDown", session, descriptor + "<viewIndex>0</viewIndex><columnName>country_wp_2_dr_/Country</columnName>");
            Assert.Equal(views, Views(drilled));

            // The sales amount of the France row drills into the sale amounts behind it: a view
            // of its own, asked for France.
            log = LogLength();
            drilled = Call("ApplyRowDrillDown", session, descriptor + "<viewIndex>0</viewIndex><columnName>default agg_wp_0_dr_/Count</columnName><rowIndex>0</rowIndex>");
            Assert.Equal(session, Text(drilled, "q:Session"));
            string[] drilledColumns = { "country_wp_2_dr_/Country ID", "country_wp_2_dr_/Country", "country_wp_2_dr_/Count", "sale amounts_wp_0_dr_/Count" };
            Assert.Equal("ViewData 1: " + string.Join(", ", drilledColumns), Views(drilled).Last());
            Assert.Contains("MEMBER [Measures].[sale amounts_wp_0_dr_/Count] AS '[Measures].[Sales Amount].Value'", LogSince(log));
            Assert.Contains("{" + string.Join(", ", drilledColumns.Select(c => "[Measures].[" + c + "]")) + "} ON COLUMNS,\n" +
                "Filter([Customer].[Country].Members, Cast([Measures].[country_wp_2_dr_/Country ID].Value AS STRING) = Cast(\"[Customer].[Country].&[France]\" AS STRING)) ON ROWS", LogSince(log));
        }

        [Fact]
        public void PreviewWritesReportDefinitionShownByViewerPage()
        {
            string session = SalesByCountry();
            string rdlPath = Path.Combine(WebDir(), "App_Data", "Report" + session + ".rdl");
            DateTime before = DateTime.Now.AddSeconds(-2);

            string url = Result(Call("PreviewReport", "<sessionData>" + session + "</sessionData>"), "PreviewReport").InnerText;
            Assert.Equal("/FenlatroReportViewer.aspx?Id=" + session, url);

            Assert.True(File.GetLastWriteTime(rdlPath) >= before, "The session's report definition was not written");
            XmlDocument rdl = new XmlDocument();
            rdl.Load(rdlPath);
            XmlNamespaceManager rdlNs = new XmlNamespaceManager(rdl.NameTable);
            rdlNs.AddNamespace("r", "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition");
            Assert.Equal(new[] { "country_wp_2_dr__Country_ID", "default_agg_wp_0_dr__Count" },
                rdl.SelectNodes("/r:Report/r:DataSets/r:DataSet/r:Fields/r:Field/r:DataField", rdlNs).Cast<XmlNode>().Select(n => n.InnerText).ToArray());
            string query = rdl.SelectSingleNode("/r:Report/r:DataSets/r:DataSet/r:Query/r:CommandText", rdlNs).InnerText;
            Assert.Contains("MEMBER [Measures].[default agg_wp_0_dr_/Count] AS '[Measures].[Sales Amount].Value'", query);
            Assert.Contains("[Customer].[Country].Members ON ROWS", query);
            Assert.Equal("Data Source=127.0.0.1;Catalog=Sample", rdl.SelectSingleNode("//r:DataSource/r:ConnectionProperties/r:ConnectString", rdlNs).InnerText);

            // The page shows that session's data (no rows) in the fields of the definition.
            string page = Get(BaseUrl + url);
            Assert.Contains("sale amounts grouped by country", page);
            Assert.Contains("<th>country_wp_2_dr__Country_ID</th><th>default_agg_wp_0_dr__Count</th>", page);
            Assert.DoesNotContain("<td>", page);

            // Another user's preview leaves this session's report as it is.
            Call("PreviewReport", "<sessionData>" + Text(Pick(Pick(NewQuestion(), "sale amounts"), "grouped by customer"), "q:Session") + "</sessionData>");
            Assert.Contains("<th>country_wp_2_dr__Country_ID</th><th>default_agg_wp_0_dr__Count</th>", Get(BaseUrl + url));

            // Without an Id the page has no report to show.
            page = Get(BaseUrl + "/FenlatroReportViewer.aspx");
            Assert.Contains("<div id=\"ReportViewer1\">", page);
            Assert.DoesNotContain("<h2>", page);
            Assert.DoesNotContain("<table>", page);
        }

        [Fact]
        public void PublishedReportIsStoredAndItsFolderListed()
        {
            string session = SalesByCountry();
            string folder = "WebServiceTests-" + Guid.NewGuid().ToString("N");
            string folderPath = Path.Combine(WebDir(), "..", "stubs", "ReportServer", "App_Data", "Catalog", folder);
            try
            {
                string url = Result(Call("PublishReport", "<sessionData>" + session + "</sessionData><folder>/" + folder + "</folder>"), "PublishReport").InnerText;
                // ReportServer of App_Data/NLIConfig.xml.
                Assert.Equal("http://127.0.0.1:8089/ReportServer/Reports/Pages/Report.aspx?ItemPath=%2f" + folder + "%2fsale+amounts+grouped+by+country", url);

                Assert.Contains("/" + folder, Texts(Result(Call("GetReportFolders", ""), "GetReportFolders"), "q:string"));

                // The stored definition is the server form: fields name their measures.
                XmlDocument rdl = new XmlDocument();
                rdl.Load(Path.Combine(folderPath, "sale amounts grouped by country.rdl"));
                XmlNamespaceManager rdlNs = new XmlNamespaceManager(rdl.NameTable);
                rdlNs.AddNamespace("r", "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition");
                string[] fields = rdl.SelectNodes("/r:Report/r:DataSets/r:DataSet/r:Fields/r:Field/r:DataField", rdlNs).Cast<XmlNode>().Select(n => n.InnerText).ToArray();
                Assert.Equal(2, fields.Length);
                Assert.Contains("UniqueName=\"[Measures].[country_wp_2_dr_/Country ID]\"", fields[0]);
                Assert.Contains("UniqueName=\"[Measures].[default agg_wp_0_dr_/Count]\"", fields[1]);
                Assert.Contains("[Customer].[Country].Members ON ROWS", rdl.SelectSingleNode("//r:CommandText", rdlNs).InnerText);
            }
            finally
            {
                if (Directory.Exists(folderPath))
                {
                    Directory.Delete(folderPath, true);
                }
            }
        }

        [Fact]
        public void ReportFoldersFaultWhenTheReportServerDoesNotAnswer()
        {
            // The report service is pointed at a port where nothing listens, then set back.
            const string ConfigNs = "http://nli-config.example/";
            string service = Call("GetReportServiceUrl", "", "/ConfigService.asmx", ConfigNs).DocumentElement.InnerText;
            try
            {
                Call("SetReportServiceUrl", "<url>http://127.0.0.1:9/ReportServer/ReportService.asmx</url>", "/ConfigService.asmx", ConfigNs);
                Assert.Contains("Problem contacting report server", Text(Call("GetReportFolders", ""), "//soap:Fault/faultstring"));
            }
            finally
            {
                Call("SetReportServiceUrl", "<url>" + service + "</url>", "/ConfigService.asmx", ConfigNs);
            }
            Assert.Equal(service, Call("GetReportServiceUrl", "", "/ConfigService.asmx", ConfigNs).DocumentElement.InnerText);
        }

        [Fact]
        public void WsdlShowsConfiguredServiceAddress()
        {
            XmlDocument wsdl = new XmlDocument();
            wsdl.LoadXml(Get(BaseUrl + "/Service.asmx?WSDL"));
            XmlNamespaceManager wsdlNs = new XmlNamespaceManager(wsdl.NameTable);
            wsdlNs.AddNamespace("soap", "http://schemas.xmlsoap.org/wsdl/soap/");
            // WebServiceHost and WebServicePort of web/Web.config.
            Assert.Equal("http://127.0.0.1:8089/Service.asmx", ((XmlElement) wsdl.SelectSingleNode("//soap:address", wsdlNs)).GetAttribute("location"));
        }
    }
}

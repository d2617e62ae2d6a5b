/*
 * Drives the model-configuration SOAP service of an already running web application with
 * hand-built SOAP 1.1 posts and checks the XML it answers. Post builds the envelope, sends it and
 * returns the method's Result element or throws the fault text; Call, Arg and Strings narrow it to
 * the configuration service, and the helpers turn its answers into sorted strings, entity names or
 * the active model. Tests that need a second model build it with CreateSalesModel before their try
 * block and remove it with RemoveSalesModel in finally, after first putting back the active model
 * or report URLs they changed, so the next test finds App_Data as before.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace Jalrelix.Tests
{
    /// <summary>
    /// ConfigService.asmx (014) of the started web application, called over SOAP 1.1: the model
    /// files in App_Data, models built from cube files and from the OLAP stand-in's cubes, the
    /// inflector and sample sentences, and the report settings. The tests share the application
    /// (and its App_Data) with the other web tests, so they run in their collection one at a time
    /// and put back what they change: the active model, the report URLs, and the models and cube
    /// files they create.
    /// </summary>
    [Collection("WebApp")]
    public class ConfigServiceTests
    {
        /// <summary>
        /// Read once per run; an environment variable replaces the default address, and a trailing
        /// "/" is trimmed so that BaseUrl + "/" + service never holds a double slash.
        /// </summary>
        private static readonly string BaseUrl =
            (Environment.GetEnvironmentVariable("JALRELIX_URL") ?? "http://127.0.0.1:8089").TrimEnd('/');

        /// <summary>
        /// Request method elements and every element the tests read are named in these namespaces,
        /// so a namespace that differs from the service's makes Element lookups answer null.
        /// </summary>
        private static readonly XNamespace Config = "http://nli-config.example/";
        private static readonly XNamespace Query = "http://querytool.example/";
        /// <summary>
        /// The SOAP 1.1 envelope namespace; a fault is recognised by a Body child named Fault in
        /// it.
        /// </summary>
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";

        /// <summary>
        /// The stand-in OLAP server's second cube, and the files CreateModelFromServer names after it.
        /// </summary>
        private const string SalesRoot = "127.0.0.1-Sample-Sales";
        /// <summary>
        /// Both file names come from the root: the root with ".mdl" is the model file and with
        /// ".cbe" its cube file.
        /// </summary>
        private const string SalesModel = SalesRoot + ".mdl";
        private const string SalesCube = SalesRoot + ".cbe";

        /// <summary>
        /// The entity names in the order the built Sales model lists them: levels, then measures,
        /// then one verb per dimension and measure pair, measure by measure (store and time for
        /// store sales, then for unit sales); Assert.Equal compares this order too.
        /// </summary>
        private static readonly string[] SalesEntities =
        {
            "[Store].[Country]", "[Store].[City]", "[Time].[Year]", "[Time].[Month]",
            "[Measure].[store sales]", "[Measure].[unit sales]",
            "store_store sales_VERB", "time_store sales_VERB", "store_unit sales_VERB", "time_unit sales_VERB",
        };

        #region SOAP

        /// <summary>
        /// A SOAP fault answered by the application; the message is its faultstring.
        /// </summary>
        private class SoapFault : Exception
        {
            public SoapFault(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// Posts one SOAP 1.1 call and answers its &lt;Method&gt;Result element (null when the
        /// method answers nothing); a soap:Fault is thrown as a SoapFault.
        /// </summary>
        private static XElement Post(string service, XNamespace ns, string method, params object[] arguments)
        {
            // Each argument is an XElement placed under the wrapper element named after the method
            // in the service's namespace; the xmlns attribute makes the envelope use the "soap"
            // prefix.
            XDocument request = new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
                new XElement(Soap + "Body", new XElement(ns + method, arguments))));
            HttpWebRequest http = (HttpWebRequest) WebRequest.Create(BaseUrl + "/" + service);
            http.Method = "POST";
            http.ContentType = "text/xml; charset=utf-8";
            // The action is the namespace name followed by the method name, quoted, so the
            // namespace must end in "/" for it to read, for example, namespace + "GetModel".
            http.Headers.Add("SOAPAction", "\"" + ns.NamespaceName + method + "\"");
            // UTF-8 bytes, matching the charset announced in the content type.
            byte[] body = Encoding.UTF8.GetBytes(request.ToString());
            using (Stream stream = http.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            string text;
            // GetResponse throws a WebException for an error status; only those carrying a
            // response are caught below, so a failure with no response still propagates out of the
            // test.
            try
            {
                using (WebResponse response = http.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    text = reader.ReadToEnd();
                }
            }
            catch (WebException ex) when (ex.Response != null)
            {
                // A fault comes back as HTTP 500 with the soap:Fault body.
                using (StreamReader reader = new StreamReader(ex.Response.GetResponseStream()))
                {
                    text = reader.ReadToEnd();
                }
            }
            // The first element of the Body is either the method's Response wrapper or soap:Fault;
            // a body that is not XML makes Parse throw.
            XElement answer = XDocument.Parse(text).Root.Element(Soap + "Body").Elements().First();
            if (answer.Name == Soap + "Fault")
            {
                // faultstring has no namespace in a SOAP 1.1 fault, so it is read by its bare
                // name; the string cast gives null when it is absent.
                throw new SoapFault((string) answer.Element("faultstring"));
            }
            // Null for a method that answers nothing, since its wrapper then holds no Result
            // element.
            return answer.Element(ns + (method + "Result"));
        }

        private static XElement Call(string method, params object[] arguments)
        {
            // Every configuration call goes to this one endpoint in the Config namespace.
            return Post("ConfigService.asmx", Config, method, arguments);
        }

        private static XElement Arg(string name, object value)
        {
            // The value can be a primitive, written as its text (true as "true"), or an XElement,
            // nested whole, as UpdateModel's edited entity is.
            return new XElement(Config + name, value);
        }

        private static string[] Strings(XElement result)
        {
            // String arrays come back as repeated string children; a null result gives an empty
            // array, so Assert.Empty holds for a method that answers nothing.
            return result == null ? new string[0] : result.Elements(Config + "string").Select(s => s.Value).ToArray();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Name, file name, activeness and description of each model GetModelInfo lists, sorted.
        /// </summary>
        private static string[] ModelInfos()
        {
            // Each model becomes "Name|FileName|IsActive|Description", for example
            // "Sample|Sample.mdl|true|Created From File"; a missing element adds nothing, and the
            // ordinal sort makes comparisons independent of the service's order.
            return Call("GetModelInfo").Elements(Config + "ModelInfo")
                .Select(m => (string) m.Element(Config + "Name") + "|" + (string) m.Element(Config + "FileName") + "|" +
                             (string) m.Element(Config + "IsActive") + "|" + (string) m.Element(Config + "Description"))
                .OrderBy(s => s, StringComparer.Ordinal).ToArray();
        }

        private static string ActiveModel()
        {
            // Single throws unless exactly one model is marked active, so each call also checks
            // that rule.
            return Call("GetModelInfo").Elements(Config + "ModelInfo")
                .Where(m => (bool) m.Element(Config + "IsActive")).Select(m => (string) m.Element(Config + "Name")).Single();
        }

        private static XElement Entity(XElement model, string name)
        {
            // Single throws when the name is missing or repeated.
            return model.Element(Config + "Entities").Elements(Config + "Entity").Single(e => (string) e.Attribute("Name") == name);
        }

        private static string[] EntityNames(XElement model)
        {
            // Document order is kept, so comparisons with this array check order as well as names.
            return model.Element(Config + "Entities").Elements(Config + "Entity").Select(e => (string) e.Attribute("Name")).ToArray();
        }

        /// <summary>
        /// The words the menus of a new question offer under the active model (Service.asmx).
        /// </summary>
        private static string[] MenuWords()
        {
            XElement data = Post("Service.asmx", Query, "GetQueryData",
                new XElement(Query + "sessionData", ""), new XElement(Query + "forceInit", true));
            // The menu words are every AdjustedReplacementSurfaceForm in the answer, sorted
            // ordinally so the assertions ignore menu order.
            return data.Descendants(Query + "AdjustedReplacementSurfaceForm").Select(e => e.Value)
                .OrderBy(s => s, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// Builds the model of the stand-in's Sales cube (writing its cube file too) and answers the
        /// cube file's path as the application reports it.
        /// </summary>
        private static string CreateSalesModel()
        {
            // Overwrite is true so that a Sales model left by an interrupted run does not make the
            // call answer false, as CreateModel does for an existing model.
            Assert.True((bool) Call("CreateModelFromServer", Arg("server", "127.0.0.1"), Arg("catalog", "Sample"),
                Arg("cube", "Sales"), Arg("overwrite", true)));
            // CubeName holds the cube file's full path, which RemoveSalesModel needs to delete it.
            return (string) Call("GetModel", Arg("filename", SalesModel)).Element(Config + "CubeName");
        }

        /// <summary>
        /// Deletes the Sales model, and its cube file, which no web method deletes: the application
        /// runs on this machine, so the file is deleted at the path the model names.
        /// </summary>
        private static void RemoveSalesModel(string cubePath)
        {
            // The model is deleted first; a null path, as when creation failed before the path was
            // read, skips the file deletion.
            Call("DeleteModel", Arg("model", SalesModel));
            if (cubePath != null && File.Exists(cubePath))
            {
                File.Delete(cubePath);
            }
        }

        #endregion

        [Fact]
        public void ModelFilesAreListedLoadedActivatedAndDeleted()
        {
            // Remembered so that finally can make it active again.
            string active = ActiveModel();
            Assert.Equal("Sample", active);
            string[] sampleMenus = MenuWords();
            Assert.Equal(new[] { "categories", "countries", "customers", "orders", "products", "sale amounts" }, sampleMenus);

            // Created before try so that finally has the cube path to delete.
            string cubePath = CreateSalesModel();
            try
            {
                Assert.Equal(new[] { SalesCube, "Sample.cbe" }, Strings(Call("ListCubeFiles")).OrderBy(s => s, StringComparer.Ordinal));
                // The Sales description holds a part that differs per run, so everything from the
                // last "|" is cut away: "name|file|false" is compared, while Sample keeps its
                // fixed description.
                Assert.Equal(new[] { SalesRoot + "|" + SalesModel + "|false", "Sample|Sample.mdl|true|Created From File" },
                    ModelInfos().Select(s => s.StartsWith(SalesRoot) ? s.Substring(0, s.LastIndexOf('|')) : s));

                XElement sample = Call("GetModel", Arg("filename", "Sample.mdl"));
                Assert.Equal("Sample", (string) sample.Element(Config + "Name"));
                Assert.Equal(new[]
                {
                    "[Product].[Category]", "[Product].[Product]", "[Customer].[Country]", "[Customer].[Customer]",
                    "[Measure].[sales amount]", "[Measure].[order count]", "product_sales amount_VERB",
                    "customer_sales amount_VERB", "product_order count_VERB", "customer_order count_VERB",
                }, EntityNames(sample));

                // The next question is asked of the newly active model.
                Call("SetActiveModel", Arg("model", SalesRoot));
                Assert.Equal(SalesRoot, ActiveModel());
                // Menus now offer the Sales cube's levels and measures in plural form.
                Assert.Equal(new[] { "cities", "countries", "months", "store sales", "unit sales", "years" }, MenuWords());

                Call("SetActiveModel", Arg("model", active));
                // Going back to the first model gives back exactly the menus seen before.
                Assert.Equal(sampleMenus, MenuWords());

                // Deleting the model leaves its cube file.
                Call("DeleteModel", Arg("model", SalesModel));
                // Only Sample is listed once the Sales model is gone.
                Assert.Equal(new[] { "Sample|Sample.mdl|true|Created From File" }, ModelInfos());
                Assert.Contains(SalesCube, Strings(Call("ListCubeFiles")));
            }
            finally
            {
                // The active model is reset before removal, so the model being deleted is not the
                // active one.
                Call("SetActiveModel", Arg("model", active));
                RemoveSalesModel(cubePath);
            }
            // Checked after cleanup: only the sample cube file remains, so later tests see
            // App_Data as before.
            Assert.Equal(new[] { "Sample.cbe" }, Strings(Call("ListCubeFiles")));
        }

        [Fact]
        public void CreateModelBuildsTheModelOfACubeFile()
        {
            string cubePath = CreateSalesModel();
            try
            {
                // The model is deleted but its cube file kept, so CreateModel can rebuild it from
                // the file; overwrite false then succeeds because no model exists.
                Call("DeleteModel", Arg("model", SalesModel));
                Assert.True((bool) Call("CreateModel", Arg("cubeFile", SalesCube), Arg("overwrite", false)));

                XElement model = Call("GetModel", Arg("filename", SalesModel));
                Assert.Equal(SalesRoot, (string) model.Element(Config + "Name"));
                // Built from a file, the description is fixed, unlike the server-built one checked
                // below.
                Assert.Equal("Created From File", (string) model.Element(Config + "Description"));
                Assert.Equal(SalesEntities, EntityNames(model));
                XElement city = Entity(model, "[Store].[City]");
                // The level "City" gives the noun "city" and the plural "cities"; its group is the
                // dimension and it executes at its own level.
                Assert.Equal(new[] { "city", "cities", "Store", "Level", "[Store].[City]" },
                    new[] { "Noun", "Plural", "GroupName", "Category", "LevelOfExecution" }.Select(a => (string) city.Attribute(a)));
                Assert.Equal(new[] { "City ID", "City", "City Count", "Store Manager" },
                    city.Element(Config + "Attributes").Elements().Select(a => (string) a.Attribute("Name")));
                XElement measure = Entity(model, "[Measure].[store sales]");
                // A measure executes over each dimension of the cube, listed with ";" between
                // them.
                Assert.Equal(new[] { "store sale", "store sales", "Measure", "[Store];[Time]" },
                    new[] { "Noun", "Plural", "Category", "LevelOfExecution" }.Select(a => (string) measure.Attribute(a)));
                // The store sales measure carries two decimals; unit sales, checked elsewhere,
                // carries none.
                Assert.Equal("#,##0.00", (string) measure.Descendants(Config + "Format").Single());

                // The model matches its cube, so updating it from the cube changes nothing.
                Assert.Empty(Strings(Call("UpdateModelFromCube", Arg("modelId", SalesModel))));
            }
            finally
            {
                RemoveSalesModel(cubePath);
            }
        }

        [Fact]
        public void UpdateModelReplacesTheEditedEntities()
        {
            string cubePath = CreateSalesModel();
            try
            {
                XElement city = Entity(Call("GetModel", Arg("filename", SalesModel)), "[Store].[City]");
                city.SetAttributeValue("Noun", "town");
                city.SetAttributeValue("Plural", "towns");
                city.SetAttributeValue("AutoGeneratePlural", false);
                // Only the edited entity is sent; the model keeps its others.
                Call("UpdateModel", Arg("modelName", SalesModel), Arg("entities", city));

                XElement model = Call("GetModel", Arg("filename", SalesModel));
                // The replacement goes to the end of the entities.
                Assert.Equal(SalesEntities.Where(e => e != "[Store].[City]").Concat(new[] { "[Store].[City]" }), EntityNames(model));
                XElement town = Entity(model, "[Store].[City]");
                Assert.Equal(new[] { "town", "towns", "false" },
                    new[] { "Noun", "Plural", "AutoGeneratePlural" }.Select(a => (string) town.Attribute(a)));
                // Changing the words leaves the entity's four attributes in place.
                Assert.Equal(4, town.Element(Config + "Attributes").Elements().Count());

                // An entity the model lacks is refused, and the model stays as it was.
                city.SetAttributeValue("Name", "[Store].[Street]");
                SoapFault fault = Assert.Throws<SoapFault>(() => Call("UpdateModel", Arg("modelName", SalesModel), Arg("entities", city)));
                Assert.Contains("Entity ([Store].[Street]) does not exist in model", fault.Message);
                // Compared with the model read after the first update, so a refused update must
                // change nothing.
                Assert.Equal(EntityNames(model), EntityNames(Call("GetModel", Arg("filename", SalesModel))));
            }
            finally
            {
                RemoveSalesModel(cubePath);
            }
        }

        [Fact]
        public void GetPluralAndGetSentences()
        {
            // Wraps GetPlural: a word and whether it names a measure give the plural the service
            // answers.
            Func<string, bool, string> plural = (word, isMeasure) =>
                (string) Call("GetPlural", Arg("word", word), Arg("isMeasure", isMeasure));
            // Only the last word of a non-measure is made plural: "category" becomes "categories".
            Assert.Equal("product categories", plural("product category", false));
            Assert.Equal("store sales", plural("store sale", true));
            // A measure ending in "ed" has its first word made plural; an average stays as it is.
            Assert.Equal("quantities ordered", plural("quantity ordered", true));
            Assert.Equal("sales average", plural("sales average", true));

            // Built models hold no subject or object relations, so they give no sentences.
            Assert.Empty(Call("GetSentences", Arg("modelName", "Sample.mdl"), Arg("entityName", "[Product].[Product]")).Elements());

            string cubePath = CreateSalesModel();
            try
            {
                // A client makes a verb of stores selling: the city its subject, store sales its object.
                XElement verb = Entity(Call("GetModel", Arg("filename", SalesModel)), "store_store sales_VERB");
                // The verb and both relations are set on the entity's element before it is sent
                // back with UpdateModel.
                verb.SetAttributeValue("Verb", "sell");
                verb.Element(Config + "Relations").ReplaceNodes(
                    new XElement(Config + "Relation", new XAttribute("Name", "seller"), new XAttribute("relatedTo", "[Store].[City]"),
                        new XAttribute("From", "One"), new XAttribute("To", "Zero"), new XAttribute("SyntaticRole", "Subject")),
                    new XElement(Config + "Relation", new XAttribute("Name", "sold"), new XAttribute("relatedTo", "[Measure].[store sales]"),
                        new XAttribute("From", "Zero"), new XAttribute("To", "Zero"), new XAttribute("SyntaticRole", "Object")));
                Call("UpdateModel", Arg("modelName", SalesModel), Arg("entities", verb));

                // Each SampleSentence becomes "subject / verb / object", read from the Name
                // attribute of its three parts.
                Func<string, string[]> sentences = entity => Call("GetSentences", Arg("modelName", SalesModel), Arg("entityName", entity))
                    .Elements(Config + "SampleSentence")
                    .Select(s => string.Join(" / ", new[] { "SubjectEntity", "VerbEntity", "ObjectEntity" }
                        .Select(part => (string) s.Element(Config + part).Attribute("Name"))))
                    .ToArray();
                string sentence = "[Store].[City] / store_store sales_VERB / [Measure].[store sales]";
                // The sentence is found both from its subject and from its object entity.
                Assert.Equal(new[] { sentence }, sentences("[Store].[City]"));
                Assert.Equal(new[] { sentence }, sentences("[Measure].[store sales]"));
                // An entity in no relation gives no sentence.
                Assert.Empty(sentences("[Store].[Country]"));
            }
            finally
            {
                RemoveSalesModel(cubePath);
            }
        }

        [Fact]
        public void ReportUrlsAreKeptInTheConfig()
        {
            // Read first so that finally can put them back; only the endings are checked because
            // the host differs from run to run.
            string server = (string) Call("GetReportServerUrl");
            string service = (string) Call("GetReportServiceUrl");
            Assert.EndsWith("/ReportServer/", server);
            Assert.EndsWith("/ReportServer/ReportService.asmx", service);
            try
            {
                Call("SetReportServerUrl", Arg("url", "http://reports.invalid/ReportServer/"));
                Call("SetReportServiceUrl", Arg("url", "http://reports.invalid/ReportServer/ReportService2005.asmx"));
                Assert.Equal("http://reports.invalid/ReportServer/", (string) Call("GetReportServerUrl"));
                Assert.Equal("http://reports.invalid/ReportServer/ReportService2005.asmx", (string) Call("GetReportServiceUrl"));
            }
            finally
            {
                Call("SetReportServerUrl", Arg("url", server));
                Call("SetReportServiceUrl", Arg("url", service));
            }
            // Checked after finally, to show the configuration was restored.
            Assert.Equal(server, (string) Call("GetReportServerUrl"));
            Assert.Equal(service, (string) Call("GetReportServiceUrl"));
        }

        [Fact]
        public void CreateModelFromServerListsTheNewModel()
        {
            Assert.Equal(new[] { "127.0.0.1" }, Strings(Call("ListServers")));
            Assert.Equal(new[] { "Sample" }, Strings(Call("ListCatalogs", Arg("server", "127.0.0.1"))));
            Assert.Equal(new[] { "Sample", "Sales" }, Strings(Call("ListCubes", Arg("server", "127.0.0.1"), Arg("catalog", "Sample"))));

            // Null until the model is read, so a failure before then skips the file deletion in
            // RemoveSalesModel while DeleteModel is still called.
            string cubePath = null;
            try
            {
                // Overwrite is false, so this fails if an earlier test left a Sales model behind.
                Assert.True((bool) Call("CreateModelFromServer", Arg("server", "127.0.0.1"), Arg("catalog", "Sample"),
                    Arg("cube", "Sales"), Arg("overwrite", false)));
                string info = ModelInfos().Single(s => s.StartsWith(SalesRoot + "|"));
                // The description's middle varies from run to run, so only its start and end are
                // checked.
                Assert.StartsWith(SalesRoot + "|" + SalesModel + "|false|Model created ", info);
                Assert.EndsWith(" from SQL Instance 127.0.0.1, Catalog Sample, Cube Sales.", info);

                XElement model = Call("GetModel", Arg("filename", SalesModel));
                cubePath = (string) model.Element(Config + "CubeName");
                // CubeName is a full path, so only its end is compared with the file name.
                Assert.EndsWith(SalesCube, cubePath);
                Assert.Equal(SalesEntities, EntityNames(model));
                // Unit sales uses a whole-number format, unlike the two decimals of store sales.
                Assert.Equal("#,##0", (string) Entity(model, "[Measure].[unit sales]").Descendants(Config + "Format").Single());
                Assert.Contains(SalesCube, Strings(Call("ListCubeFiles")));

                // Reading the cube again from the server finds nothing new.
                Assert.Empty(Strings(Call("UpdateModelFromServer", Arg("modelId", SalesModel))));
            }
            finally
            {
                RemoveSalesModel(cubePath);
            }
        }

        [Fact]
        public void ExistingModelsAndPathsOutsideAppDataAreRefused()
        {
            // The sample model exists: without overwrite it is kept.
            Assert.False((bool) Call("CreateModel", Arg("cubeFile", "Sample.cbe"), Arg("overwrite", false)));

            // Names leaving App_Data, with either separator, or into a folder whose name begins like it.
            foreach (string name in new[] { "..\\x.mdl", "../x.mdl", "..\\App_Data2\\x.mdl" })
            {
                // The fault echoes the refused name as it was given.
                SoapFault fault = Assert.Throws<SoapFault>(() => Call("GetModel", Arg("filename", name)));
                Assert.Contains("Invalid file name: " + name, fault.Message);
            }
            // The path leaves App_Data and comes back before leaving again, so it resolves to
            // Sample.mdl in App_Data's parent and is refused.
            SoapFault deletion = Assert.Throws<SoapFault>(() => Call("DeleteModel", Arg("model", "..\\App_Data\\..\\Sample.mdl")));
            Assert.Contains("Invalid file name", deletion.Message);
            // The model list is unchanged, so neither refused call deleted anything.
            Assert.Equal(new[] { "Sample|Sample.mdl|true|Created From File" }, ModelInfos());
        }
    }
}

// Stand-in for the Reporting Services server: no report server runs here. This web service
// answers the two calls the application makes through its ReportService proxy, CreateReport and
// FindItems, on the same wire format (namespace, SOAP actions, wrapped literal elements). The
// catalog is kept on disk: a folder of the catalog is a folder under App_Data/Catalog and a report
// is the definition stored there as <Report>.rdl.
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace ReportServer
{
    /// <summary>
    /// The report server web service: stores report definitions in the catalog and lists the
    /// folders and reports of the catalog.
    /// </summary>
    [WebService(Namespace = SoapNamespace)]
    [WebServiceBinding(Name = "ReportingServiceSoap", Namespace = SoapNamespace)]
    public class ReportingService : WebService
    {
        #region Constants

        /// <summary>
        /// The XML namespace of the report server's messages and types.
        /// </summary>
        public const string SoapNamespace = "http://schemas.microsoft.com/sqlserver/2003/12/reporting/reportingservices";

        private const string ReportExtension = ".rdl";
        private const char PathSeparator = '/';

        #endregion

        #region Web methods

        /// <summary>
        /// Stores the definition of the report named <paramref name="Report"/> in the folder
        /// <paramref name="Parent"/> (a catalog path such as "/" or "/Sales"), creating the folder
        /// when it does not exist yet. A report already stored under that name is replaced when
        /// <paramref name="Overwrite"/> is true; otherwise the call fails with a SOAP fault.
        /// </summary>
        [WebMethod]
        [SoapDocumentMethod(SoapNamespace + "/CreateReport", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("Warnings")]
        public Warning[] CreateReport(string Report, string Parent, bool Overwrite, [XmlElement(DataType = "base64Binary")] byte[] Definition, Property[] Properties)
        {
            string folder = ToDirectory(Parent);
            string file = Path.Combine(folder, Report + ReportExtension);
            if (!Overwrite && File.Exists(file))
            {
                throw new SoapException("The item '" + ToCatalogPath(Parent, Report) + "' already exists.", SoapException.ClientFaultCode);
            }

            Directory.CreateDirectory(folder);
            File.WriteAllBytes(file, Definition);
            return new Warning[0];
        }

        /// <summary>
        /// Lists the folders and reports stored under <paramref name="Folder"/> (a catalog path
        /// such as "/" or "/Sales"), at every depth, each folder followed by its own contents.
        /// Items are listed by name within a folder: subfolders first, then reports.
        /// </summary>
        [WebMethod]
        [SoapDocumentMethod(SoapNamespace + "/FindItems", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("Items")]
        public CatalogItem[] FindItems(string Folder, BooleanOperatorEnum BooleanOperator, SearchCondition[] Conditions)
        {
            List<CatalogItem> items = new List<CatalogItem>();
            string folder = ToDirectory(Folder);
            if (Directory.Exists(folder))
            {
                AddItems(items, ToCatalogPath(Folder, null), folder);
            }
            else if (ToCatalogPath(Folder, null) != PathSeparator.ToString())
            {
                // The catalog root is there before anything is stored; any other folder must exist.
                throw new SoapException("The item '" + ToCatalogPath(Folder, null) + "' cannot be found.", SoapException.ClientFaultCode);
            }
            return items.ToArray();
        }

        #endregion

        #region Catalog on disk

        /// <summary>
        /// The folder on disk that holds the catalog root.
        /// </summary>
        private static string CatalogDirectory
        {
            get { return Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data", "Catalog"); }
        }

        /// <summary>
        /// Adds the items of the folder <paramref name="directory"/> on disk, whose catalog path is
        /// <paramref name="catalogPath"/>, and those of its subfolders.
        /// </summary>
        private static void AddItems(List<CatalogItem> items, string catalogPath, string directory)
        {
            string[] folders = Directory.GetDirectories(directory);
            Array.Sort(folders, StringComparer.Ordinal);
            foreach (string subdirectory in folders)
            {
                string path = ToCatalogPath(catalogPath, Path.GetFileName(subdirectory));
                items.Add(new CatalogItem { Path = path, Type = ItemTypeEnum.Folder });
                AddItems(items, path, subdirectory);
            }

            string[] reports = Directory.GetFiles(directory, "*" + ReportExtension);
            Array.Sort(reports, StringComparer.Ordinal);
            foreach (string report in reports)
            {
                items.Add(new CatalogItem { Path = ToCatalogPath(catalogPath, Path.GetFileNameWithoutExtension(report)), Type = ItemTypeEnum.Report });
            }
        }

        /// <summary>
        /// The folder on disk of the catalog folder <paramref name="catalogPath"/>: "/Sales/East"
        /// is App_Data/Catalog/Sales/East.
        /// </summary>
        private static string ToDirectory(string catalogPath)
        {
            string directory = CatalogDirectory;
            foreach (string name in Split(catalogPath))
            {
                directory = Path.Combine(directory, name);
            }
            return directory;
        }

        /// <summary>
        /// The catalog path of the item <paramref name="name"/> in the folder
        /// <paramref name="folder"/>, in the form "/Sales/Report1" ("/" for the root itself).
        /// </summary>
        private static string ToCatalogPath(string folder, string name)
        {
            List<string> names = new List<string>(Split(folder));
            if (name != null)
            {
                names.Add(name);
            }
            return PathSeparator + String.Join(PathSeparator.ToString(), names);
        }

        /// <summary>
        /// The folder names of a catalog path: "/Sales/East" gives "Sales" and "East"; "/" gives none.
        /// </summary>
        private static string[] Split(string catalogPath)
        {
            return (catalogPath ?? String.Empty).Split(new[] { PathSeparator }, StringSplitOptions.RemoveEmptyEntries);
        }

        #endregion
    }
}

// Stand-in for the Reporting Services server: the kinds of catalog item it keeps, with the XML
// names of the application's ReportService proxy.
using System;
using System.Xml.Serialization;

namespace ReportServer
{
    /// <summary>
    /// The kind of a catalog item. The stand-in keeps folders and reports only.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = ReportingService.SoapNamespace)]
    public enum ItemTypeEnum
    {
        /// <summary>
        /// A folder of the catalog.
        /// </summary>
        Folder,

        /// <summary>
        /// A report definition (.rdl) of the catalog.
        /// </summary>
        Report,
    }
}

// Stand-in for the Reporting Services server: a warning answered by CreateReport, with the XML
// name of the application's ReportService proxy.
using System;
using System.Xml.Serialization;

namespace ReportServer
{
    /// <summary>
    /// A warning answered when an item is created. The stand-in stores the definition as it is
    /// and so has none to give.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = ReportingService.SoapNamespace)]
    public class Warning
    {
    }
}

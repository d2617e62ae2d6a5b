// Stand-in for the Reporting Services server: a property set on a catalog item, with the XML name
// of the application's ReportService proxy.
using System;
using System.Xml.Serialization;

namespace ReportServer
{
    /// <summary>
    /// A property set on a catalog item when it is created. The application sets none, and the
    /// proxy's properties carry no members.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = ReportingService.SoapNamespace)]
    public class Property
    {
    }
}

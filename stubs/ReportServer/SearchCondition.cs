// Stand-in for the Reporting Services server: a condition of a FindItems search, with the XML
// name of the application's ReportService proxy.
using System;
using System.Xml.Serialization;

namespace ReportServer
{
    /// <summary>
    /// A condition of a FindItems search. The application searches with no conditions, and the
    /// proxy's conditions carry no members, so there is nothing here to match items against.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = ReportingService.SoapNamespace)]
    public class SearchCondition
    {
    }
}

// Stand-in for the Reporting Services server: how FindItems joins its search conditions, with the
// XML names of the application's ReportService proxy.
using System;
using System.Xml.Serialization;

namespace ReportServer
{
    /// <summary>
    /// How the conditions of a FindItems search are joined.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = ReportingService.SoapNamespace)]
    public enum BooleanOperatorEnum
    {
        /// <summary>
        /// An item must meet every condition.
        /// </summary>
        And,

        /// <summary>
        /// An item must meet one of the conditions.
        /// </summary>
        Or,
    }
}

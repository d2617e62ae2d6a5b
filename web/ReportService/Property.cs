namespace ReportService {
    using System;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// A property set on a catalog item when it is created. The application sets none.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/sqlserver/2003/12/reporting/reportingservices")]
    public partial class Property {
    }
}

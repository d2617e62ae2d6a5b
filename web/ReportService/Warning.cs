namespace ReportService {
    using System;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// A warning the report server answers when it creates an item. The application does not read them.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/sqlserver/2003/12/reporting/reportingservices")]
    public partial class Warning {
    }
}

namespace ReportService {
    using System;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// A condition of a FindItems search. The application searches with no conditions.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/sqlserver/2003/12/reporting/reportingservices")]
    public partial class SearchCondition {
    }
}

namespace ReportService {
    using System;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// An item of the report server's catalog, as FindItems answers it. Only the members the
    /// application reads are present; other elements of the answer are skipped when read.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/sqlserver/2003/12/reporting/reportingservices")]
    public partial class CatalogItem {
        
        private string pathField;
        
        private ItemTypeEnum typeField;
        
        /// <remarks/>
        public string Path {
            get {
                return this.pathField;
            }
            set {
                this.pathField = value;
            }
        }
        
        /// <remarks/>
        public ItemTypeEnum Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
    }
}

// Stand-in for the Reporting Services server: an item of its catalog, written as the
// application's ReportService proxy reads it (same type name, element names and namespace).
using System;
using System.Xml.Serialization;

namespace ReportServer
{
    /// <summary>
    /// An item of the catalog, as FindItems answers it: its full path, for example "/Sales" or
    /// "/Sales/Report1", and whether it is a folder or a report.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = ReportingService.SoapNamespace)]
    public class CatalogItem
    {
        #region Members

        private string m_path;
        private ItemTypeEnum m_type;

        #endregion

        #region Properties

        /// <summary>
        /// The full path of the item, starting with "/".
        /// </summary>
        public string Path
        {
            get { return m_path; }
            set { m_path = value; }
        }

        /// <summary>
        /// Whether the item is a folder or a report.
        /// </summary>
        public ItemTypeEnum Type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        #endregion
    }
}

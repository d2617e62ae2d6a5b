// Stand-in for the ReportViewer web control (Microsoft.Reporting.WebForms): only the members the
// project calls are written.
using System;
using System.IO;
using System.Xml;

namespace Microsoft.Reporting.WebForms
{
    /// <summary>
    /// A report processed in the web application: the report definition (.rdl) at ReportPath and
    /// the data given for it.
    /// </summary>
    public class LocalReport
    {
        #region Members

        private readonly ReportDataSourceCollection m_dataSources = new ReportDataSourceCollection();
        private string m_reportPath;

        #endregion

        #region Properties

        /// <summary>
        /// The data given to the report.
        /// </summary>
        public ReportDataSourceCollection DataSources
        {
            get { return m_dataSources; }
        }

        /// <summary>
        /// The file path of the report definition (.rdl).
        /// </summary>
        public string ReportPath
        {
            get { return m_reportPath; }
            set { m_reportPath = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The name the report is shown under: the title the definition holds (the value of the
        /// textbox placed straight in the report body, as the report generator writes a non-empty
        /// title), or else the definition's file name without its extension.
        /// </summary>
        internal string GetReportName()
        {
            XmlDocument definition = new XmlDocument();
            using (Stream stream = File.OpenRead(m_reportPath))
            {
                definition.Load(stream);
            }

            XmlNamespaceManager namespaces = new XmlNamespaceManager(definition.NameTable);
            namespaces.AddNamespace("rdl", definition.DocumentElement.NamespaceURI);
            XmlNode title = definition.SelectSingleNode("/rdl:Report/rdl:Body/rdl:ReportItems/rdl:Textbox/rdl:Value", namespaces);
            if (title != null && title.InnerText.Length > 0)
            {
                return title.InnerText;
            }
            return Path.GetFileNameWithoutExtension(m_reportPath);
        }

        #endregion
    }
}

// Stand-in for the ReportViewer web control (Microsoft.Reporting.WebForms): only the members the
// project calls are written. The control renders a local report's data as a plain HTML table.
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.Reporting.WebForms
{
    /// <summary>
    /// Shows a report on a page. In local processing mode it renders the report's name as a heading
    /// and the first data source's table under it: one header row with the column names and one
    /// row per data row, all text HTML-encoded. It renders nothing else, and nothing while the
    /// report has no data source.
    /// </summary>
    public class ReportViewer : WebControl
    {
        #region Members

        private readonly LocalReport m_localReport = new LocalReport();
        private ProcessingMode m_processingMode;

        #endregion

        #region Properties

        /// <summary>
        /// The report processed in the web application.
        /// </summary>
        public LocalReport LocalReport
        {
            get { return m_localReport; }
        }

        /// <summary>
        /// Where the report is processed; only Local is rendered.
        /// </summary>
        public ProcessingMode ProcessingMode
        {
            get { return m_processingMode; }
            set { m_processingMode = value; }
        }

        #endregion

        #region Rendering

        /// <summary>
        /// The control is a div, so that the heading and table it holds are valid HTML.
        /// </summary>
        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        /// <summary>
        /// Writes the report name and the first data source's table.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (m_processingMode != ProcessingMode.Local || m_localReport.DataSources.Count == 0)
            {
                return;
            }
            DataTable table = m_localReport.DataSources[0].Value as DataTable;
            if (table == null)
            {
                return;
            }

            writer.RenderBeginTag(HtmlTextWriterTag.H2);
            writer.WriteEncodedText(m_localReport.GetReportName());
            writer.RenderEndTag();

            writer.RenderBeginTag(HtmlTextWriterTag.Table);
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
            foreach (DataColumn column in table.Columns)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Th);
                writer.WriteEncodedText(column.ColumnName);
                writer.RenderEndTag();
            }
            writer.RenderEndTag();

            foreach (DataRow row in table.Rows)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                foreach (DataColumn column in table.Columns)
                {
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    writer.WriteEncodedText(Convert.ToString(row[column]));
                    writer.RenderEndTag();
                }
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
        }

        #endregion
    }
}

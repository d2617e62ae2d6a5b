// Stand-in for the ReportViewer web control (Microsoft.Reporting.WebForms): only the members the
// project calls are written.
using System;

namespace Microsoft.Reporting.WebForms
{
    /// <summary>
    /// Where a report viewer's report is processed.
    /// </summary>
    public enum ProcessingMode
    {
        /// <summary>
        /// The report is processed in the web application, from LocalReport.
        /// </summary>
        Local,

        /// <summary>
        /// The report is processed by a report server. The stand-in renders nothing then.
        /// </summary>
        Remote,
    }
}

// Stand-in for the ReportViewer web control (Microsoft.Reporting.WebForms): only the members the
// project calls are written.
using System;
using System.Collections.ObjectModel;

namespace Microsoft.Reporting.WebForms
{
    /// <summary>
    /// The data sources of a local report.
    /// </summary>
    public class ReportDataSourceCollection : Collection<ReportDataSource>
    {
    }
}

namespace Jalrelix
{
	public partial class FenlatroReportViewer
	{
		/// <summary>
		/// The report viewer control.
		/// </summary>
		protected global::Microsoft.Reporting.WebForms.ReportViewer ReportViewer1;

		/// <summary>
		/// The page form.
		/// </summary>
		protected global::System.Web.UI.HtmlControls.HtmlForm form1;
	}
}

namespace Jalrelix
{
	using System;
	using System.Data;
	using System.Linq;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.WebControls.WebParts;
	using System.Web.UI.HtmlControls;
	using System.Drawing.Imaging;
	using Microsoft.Reporting.WebForms;
	using QueryViewing;
	using NLIWS;
	
	/// <summary>
  /// The fenlatro report viewer.
  /// </summary>
	public partial class FenlatroReportViewer : System.Web.UI.Page
	{
		private const string APPLICATION = "JalrelixApplication";
		protected System.Web.Profile.DefaultProfile Profile
		{
			get {return (global::System.Web.Profile.DefaultProfile)Context.Profile;} 
		}
		
		protected global::System.Web.HttpApplication ApplicationInstance 
		{
			get {return Context.ApplicationInstance;}
		}
		
		/// <summary>
    /// The page_ load.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The e.
    /// </param>
    protected void Page_Load(object sender, EventArgs e)
		{
            // Without an Id the page loads with no data source or report path, so the viewer has
            // nothing to render.
            string query_id = Request["Id"];
			if(query_id != null)
			{
                Session session = new Session(query_id, GetApplicationData());

                // Only the first table of the returned set is shown; a result with no tables
                // throws here.
                DataSet result = session.m_query.GetData();
                DataTable result_table = result.Tables[0];

                // Column names are made into identifiers, presumably so they match the field names
                // the report definition expects.
                foreach (DataColumn column in result_table.Columns)
                    column.ColumnName = Jalrelix.MSRDLGeneration.MSRDLGenerator.ToClsIdentifier(column.ColumnName);

                // Set a name for the dataset
                result_table.TableName = "Table";

                // Create an instance of the local report datasource
                ReportDataSource reportDataSource = new ReportDataSource();
                reportDataSource.Value = result_table;
                // This name must match the dataset name declared in the session's report
                // definition, or the report fails to bind.
                reportDataSource.Name = "DataSet1";

                // Set the report datasource
                ReportViewer1.LocalReport.DataSources.Clear();
                ReportViewer1.LocalReport.DataSources.Add(reportDataSource);
                ReportViewer1.LocalReport.ReportPath = NLIConfig.DataPath + "/Report" + session.m_sessionId + ".rdl";
                ReportViewer1.ProcessingMode = ProcessingMode.Local;
            }
        }

        /// <summary>
        /// Check-then-store is not locked, so two first requests can each create an engine entry;
        /// the last write wins.
        /// </summary>
        private ApplicationData GetApplicationData()
        {
            if (Application[APPLICATION] != null)
            {
                // restore application data from the Application
                return (ApplicationData)Application[APPLICATION];
            }
            else
            {
                // initialize the application data
                ApplicationData application_data = new ApplicationData();

                // 1. Instantiate the WSEngine
                application_data.m_engine = WSEngine.GetInstance();

                // save the TheMainApplicationData
                Application[APPLICATION] = application_data;

                return application_data;
            }
        }
 	}
}

// Stand-in for the ReportViewer web control (Microsoft.Reporting.WebForms): only the members the
// project calls are written.
using System;

namespace Microsoft.Reporting.WebForms
{
    /// <summary>
    /// Data given to a local report under the name of one of the report's data sets.
    /// </summary>
    public class ReportDataSource
    {
        #region Members

        private string m_name;
        private object m_value;

        #endregion

        #region Properties

        /// <summary>
        /// The name of the report's data set this data is for, for example "DataSet1".
        /// </summary>
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        /// The data; the stand-in renders a DataTable.
        /// </summary>
        public object Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        #endregion
    }
}

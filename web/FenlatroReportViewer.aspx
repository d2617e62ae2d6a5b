<%@ Page Language="C#" Inherits="Jalrelix.FenlatroReportViewer" %>
<%@ Register Assembly="Microsoft.ReportViewer.WebForms" Namespace="Microsoft.Reporting.WebForms" TagPrefix="rsweb" %>
<html>
<head><title>Report</title></head>
<body>
  <form id="form1" runat="server">
    <rsweb:ReportViewer ID="ReportViewer1" runat="server" />
  </form>
</body>
</html>

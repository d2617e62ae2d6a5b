<%-- Stand-in for the Reporting Services server: the report server web service (see ReportingService.cs). --%>
<%@ WebService Language="C#" Class="ReportServer.ReportingService" %>

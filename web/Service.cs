/*
 * Serves the query tool as a SOAP web service. Each web method rebuilds a Session from the
 * client's sessionData string and the shared application data, works on that session's query or
 * result, then puts session.Serialize() into the answer, so the client's next call carries the
 * updated state. The engine lives once in Application state and is shared across requests.
 * GetResultData is where m_result is built from the query, and ApplySelection and the drill-downs
 * then work on m_result as the rebuilt session holds it. Reports are either written to a file for
 * preview or created on the report server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using Jalrelix.Utility;
using Jalrelix.Reports;
using Jalrelix.Engines;
using ReportService;
using log4net;
using log4net.Config;
using NLIWS;
using Jalrelix;


[WebService(Namespace = "http://querytool.example/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class Service : System.Web.Services.WebService
{
    /// <summary>
    /// Key for the single ApplicationData value kept in Application state; GetApplicationData both
    /// reads and writes under it.
    /// </summary>
    private const string APPLICATION = "JalrelixApplication";
    /// <summary>
    /// Static, so one logger serves every Service instance and request.
    /// </summary>
    private static ILogger m_logger = LoggerProvider.GetLogger("Service");

    /// <summary>
    /// ASMX creates a service instance per request, so log4net configuration is applied again on
    /// every call.
    /// </summary>
    public Service()
    {
        // Configure logging
        XmlConfigurator.Configure();
    }

    /// <summary>
    /// On the first call, stores a new struct holding the engine from WSEngine.GetInstance; later
    /// calls unbox the stored value, so every caller reaches the same engine.
    /// </summary>
    private ApplicationData GetApplicationData()
    {
        if (null != Application[APPLICATION])
            return (ApplicationData)Application[APPLICATION];

        ApplicationData appData;
        appData = default(ApplicationData);
        appData.m_engine = WSEngine.GetInstance();
        Application[APPLICATION] = appData;

        return appData;
    }

    [WebMethod]
    public string GetLicenseInfo()
    {
        // Needs no session: the licence text comes straight from NLIConfig, and any failure there
        // reaches the client unwrapped.
        return NLIConfig.GetInstance().GetLicenseInfo();
    }
    
    // QUERY
    [WebMethod]
    public QueryData GetQueryData(string sessionData, bool forceInit)
    {
        try
        {
            Session session = new Session(sessionData, GetApplicationData());
            // With forceInit the restored query is replaced by a fresh one from the engine before
            // it is read, and the flag is also passed on to GetQueryData.
            if (forceInit)
            {
                session.m_query = GetApplicationData().m_engine.CreateQuery();
            }
            QueryData queryData = session.m_query.GetQueryData(forceInit);
            // Only this serialized session carries the query forward; a client that drops it loses
            // the query.
            queryData.Session = session.Serialize();
            return queryData;
        }
        catch (Exception e)
        {
            // Any failure, including a sessionData string the Session constructor rejects, is
            // reported with this title and message, and the cause is kept as the inner exception.
            throw new ServiceException("Error Getting Query Data", "The query data could not be read", e);
        }    
    }

    [WebMethod]
    // moves 1 step back
    public QueryData RemoveWord(string sessionData)
    {
        Session session = new Session(sessionData, GetApplicationData());
        // Before and after entries bracket each query change, so the log shows the title on both
        // sides of the step.
        LogQueryState(session, "RemoveWord - before");

        // The step is made on the restored query; the change only lasts because the session is
        // serialized again below.
        QueryData queryData = session.m_query.RemoveWord();

        LogQueryState(session, "RemoveWord - after ");
        queryData.Session = session.Serialize();
        return queryData;
    }
    
    [WebMethod]
  public QueryData AddWord(string sessionData)
    {

        Session session = new Session(sessionData, GetApplicationData());
        LogQueryState(session, "AddWord - before");

        QueryData queryData = session.m_query.AddWord();

        LogQueryState(session, "AddWord - after ");

        queryData.Session = session.Serialize();
        return queryData;
    }

    [WebMethod]
    public QueryData ApplyModification(string sessionData, QueryModificationData queryModification)
    {
        Session session = new Session(sessionData, GetApplicationData());
        LogQueryState(session, "ApplyModification - before");

        // The query applies the client's modification and returns the resulting state, which is
        // answered along with the new session.
        QueryData queryData = session.m_query.ApplyModification(queryModification);

        LogQueryState(session, "ApplyModification - after ");
        queryData.Session = session.Serialize();

        return queryData;
    }

    // From page state for formula builder
    [WebMethod]
    public QueryData SetQueryParameters(string sessionData, SimpleExpressionData[] queryParameters)
    {
        Session session = new Session(sessionData, GetApplicationData());
        LogQueryState(session, "SetQueryParameters - before");

        // The formula-builder parameters replace the query's parameters through the query itself,
        // not on the session.
        QueryData queryData = session.m_query.SetQueryParameters(queryParameters);
        
        LogQueryState(session, "SetQueryParameters - after ");
        queryData.Session = session.Serialize();
        return queryData;
    }

    // From done button
    [WebMethod]
    public QueryData SetInstanceSelection(string sessionData, InstanceSelectionData instanceSelection)
    {
        Session session = new Session(sessionData, GetApplicationData());
        LogQueryState(session, "SetInstanceSelection - before");

        // A finished instance selection is applied to the query, and the answer is full query
        // data, not the selection.
        QueryData queryData = session.m_query.SetInstanceSelection(instanceSelection);

        LogQueryState(session, "SetInstanceSelection - after ");
        queryData.Session = session.Serialize();
        return queryData;
    }

    // From instance selection button, on instance based queries
    [WebMethod]
    public InstanceSelectionData GetInstanceSelection(string sessionData)
    {
        Session session = new Session(sessionData, GetApplicationData());
        LogQueryState(session, "GetInstanceSelection");

        // Reading the selection may change nothing, yet the session is still serialized so the
        // client keeps a current string.
        InstanceSelectionData instanceSelection = session.m_query.GetInstanceSelection();

        instanceSelection.Session = session.Serialize();
        return instanceSelection;
    }

    [WebMethod]
    // From the GetInstanceSelection button
    public InstanceSelectionData RefreshInstanceSelection(string sessionData, InstanceSelectionData instanceSelection)
    {
        Session session = new Session(sessionData, GetApplicationData());
        LogQueryState(session, "RefreshInstanceSelection");
        
        // The refreshed selection is a new object returned by the query; the one passed in is only
        // the input.
        InstanceSelectionData iselection = session.m_query.RefreshInstanceSelection(instanceSelection);
        iselection.Session = session.Serialize();

        return iselection;
    }

    // RESULT
    [WebMethod]
    public ResultData GetResultData(string sessionData)
    {
        try
        {
            Session session = new Session(sessionData, GetApplicationData());
            LogQueryState(session, "GetResultData");

            // A new WSResult is built from the current query on every call, replacing any earlier
            // result and the selections or drill-downs made on it.
            session.m_result = new WSResult(session.m_query);

            ResultData result = session.m_result.GetResultData();
            result.Session = session.Serialize();
            return result;
        }
        catch (Exception e)
        {
            throw new ServiceException("GetResultData Error", "The result data could not be read", e);
        }
    }

    [WebMethod]
    public ResultData ApplySelection(string sessionData, ResultData descriptor, int groupByIndex)
    {
        Session session = new Session(sessionData, GetApplicationData());
        LogQueryState(session, "ApplySelection");

        // Exceptions here are not wrapped in ServiceException, so they reach the client as the
        // framework's own SOAP fault.
        ResultData result = session.m_result.ApplySelection(descriptor, groupByIndex);

        result.Session = session.Serialize();
        return result;
    }

    [WebMethod]
    public ResultData ApplyColumnDrillDown(string sessionData, ResultData descriptor, int viewIndex, string columnName)
    {
        try
        {
            Session session = new Session(sessionData, GetApplicationData());
            LogQueryState(session, "ApplyColumnDrillDown");

            // Passes -1 as the row argument where ApplyRowDrillDown passes a row index, so one
            // ApplyDrillDown method serves both.
            ResultData result = session.m_result.ApplyDrillDown(descriptor, viewIndex, columnName, -1);
            result.Session = session.Serialize();
            return result;
        }
        catch (Exception e)
        {
            throw new ServiceException("Drill Down Error", "The result data could not be read", e);
        }
    }

    // MSReport
    [WebMethod]
    public string PreviewReport(string sessionData)
    {
        try
        {
            Session session = new Session(sessionData, GetApplicationData());
            LogQueryState(session, "PreviewReport");

            string title = session.m_query.Title;
            // The file name comes from the session id, so session 42 writes Report42.rdl under
            // DataPath, and File.Create overwrites that session's earlier preview.
            var stream = File.Create( NLIConfig.DataPath + "/Report" + session.m_sessionId + ".rdl");
            
            // Preview builds the report with true; PublishReport builds it with false.
            var report = session.m_query.CreateMSReport(true);
            stream.Write(report, 0, report.Length);
            stream.Close();
            
            // return the report viewer url
            return "/FenlatroReportViewer.aspx?Id=" + HttpUtility.UrlEncode(sessionData);
        }
        catch (Exception e)
        {
            throw new ServiceException("Preview Report", "The report preview cannot be generated.", e);
        }
    }

    [WebMethod]
    public string PublishReport(string sessionData, string folder)
    {
        try
        {
            Session session = new Session(sessionData, GetApplicationData());
            LogQueryState(session, "PublishReport");

            // The query title becomes the report's name on the server, under the given folder.
            string reportName = session.m_query.Title;
            ReportingService rs = new ReportingService();

            rs.Url = NLIConfig.GetInstance().ReportService;
            rs.Credentials = CredentialCache.DefaultCredentials;
            // The third argument lets an existing report of the same name be overwritten; the
            // empty Property array sets no properties.
            rs.CreateReport(reportName, folder, true, session.m_query.CreateMSReport(false), new Property[0]);
            
            Uri serverUri = new Uri(NLIConfig.GetInstance().ReportServer);
            string folderPath = folder;
            // Without the trailing slash the folder and name would run together: "/Sales" and
            // "Orders" must become "/Sales/Orders".
            if (!folderPath.EndsWith("/"))
            {
                folderPath += "/";
            }
            // The relative path is resolved against the server Uri, so it replaces that Uri's last
            // segment unless the Uri ends in '/'; UrlEncode turns each '/' of the item path into
            // %2f.
            Uri reportUri = new Uri(serverUri, "Reports/Pages/Report.aspx?ItemPath=" + HttpUtility.UrlEncode(folderPath + reportName));
            return reportUri.ToString();
        }
        catch (Exception e)
        {
            throw new ServiceException("Publish Report", "The report cannot be published", e);
        }
    }
    
    [WebMethod]
    public List<string> GetReportFolders()
    {
        ReportingService rs = new ReportingService();
        rs.Credentials = CredentialCache.DefaultCredentials;
        rs.Url = NLIConfig.GetInstance().ReportService;
        List<string> folders = new List<string>();
        CatalogItem[] catalogItems;
        try
        {
            // Searches from the catalog root with no conditions, so the Or operator joins nothing.
            catalogItems = rs.FindItems("/", BooleanOperatorEnum.Or, new SearchCondition[0]);
        }
        catch (Exception e)
        {
            throw new ServiceException("Problem contacting report server", "The Reporting Service (" + rs.Url + ") did not repsond. \nPlease check that it is running and is accesible", e);
        }
        // Only folders are kept, by full path; an empty catalog gives an empty list.
        foreach (CatalogItem item in catalogItems)
        {
            if (item.Type == ItemTypeEnum.Folder)
            {
                folders.Add(item.Path);
            }
        }
        return folders;
    }

    [WebMethod]
    public ResultData ApplyRowDrillDown(string sessionData, ResultData descriptor, int viewIndex, string columnName, int rowIndex)
    {
        try
        {
            Session session = new Session(sessionData, GetApplicationData());
            LogQueryState(session, "ApplyRowDrillDown");

            ResultData result = session.m_result.ApplyDrillDown(descriptor, viewIndex, columnName, rowIndex);

            result.Session = session.Serialize();
            return result;
        }
        catch (Exception e)
        {
            throw new ServiceException("Drill down error", "The drill down data cannot be read.", e);
        }
    }

    /// <summary>
    /// Reading the title is guarded so that a failing getter turns into log text and never breaks
    /// the web method. A null query logs, for example, "Op: AddWord - before Query: unknown".
    /// </summary>
    private void LogQueryState(Session session, string operation)
    {
        string title = "unknown";
        try
        {
            if (session.m_query != null && session.m_query.Title != null)
                title = session.m_query.Title;
        }
        catch (Exception e)
        {
            title = "could not get query title: " + e.Message;
        }

        m_logger.Info("Op: " + operation + " Query: " + title);
    }
}

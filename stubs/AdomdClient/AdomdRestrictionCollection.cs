// Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient) and the OLAP server behind it:
// no OLAP server runs here and the real client cannot open a connection under Mono. Only the
// members the project calls are written; OlapServer answers the statements.

namespace Microsoft.AnalysisServices.AdomdClient
{
    /// <summary>
    /// Restrictions on the rows of a schema rowset (AdomdConnection.GetSchemaDataSet). The project
    /// passes none (null), so the stand-in holds no restrictions.
    /// </summary>
    public sealed class AdomdRestrictionCollection
    {
    }
}

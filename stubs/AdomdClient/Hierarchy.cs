// Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient) and the OLAP server behind it:
// no OLAP server runs here and the real client cannot open a connection under Mono. Only the
// members the project calls are written; OlapServer answers the statements.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.AnalysisServices.AdomdClient
{
    /// <summary>
    /// A hierarchy of a dimension and its levels, the all level first when it has one.
    /// </summary>
    public sealed class Hierarchy
    {
        #region Members

        private string m_name;
        private LevelCollection m_levels;

        #endregion

        #region Construction

        internal Hierarchy(string name, LevelCollection levels)
        {
            m_name = name;
            m_levels = levels;
        }

        #endregion

        #region Properties

        public string Name
        {
            get { return m_name; }
        }

        public LevelCollection Levels
        {
            get { return m_levels; }
        }

        #endregion
    }

    /// <summary>
    /// The hierarchies of a dimension (Dimension.Hierarchies).
    /// </summary>
    public sealed class HierarchyCollection : ReadOnlyCollection<Hierarchy>
    {
        internal HierarchyCollection(List<Hierarchy> hierarchies) : base(hierarchies)
        {
        }
    }
}

// Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient) and the OLAP server behind it:
// no OLAP server runs here and the real client cannot open a connection under Mono. Only the
// members the project calls are written; OlapServer answers the statements.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.AnalysisServices.AdomdClient
{
    /// <summary>
    /// The kind of a dimension; the real enumeration has more members (Time, Accounts, ...), with
    /// these values.
    /// </summary>
    public enum DimensionTypeEnum
    {
        Measure = 2,
        Other = 3
    }

    /// <summary>
    /// A dimension of a cube and its hierarchies.
    /// </summary>
    public sealed class Dimension
    {
        #region Members

        private string m_name;
        private DimensionTypeEnum m_dimensionType;
        private HierarchyCollection m_hierarchies;

        #endregion

        #region Construction

        internal Dimension(string name, DimensionTypeEnum dimensionType, HierarchyCollection hierarchies)
        {
            m_name = name;
            m_dimensionType = dimensionType;
            m_hierarchies = hierarchies;
        }

        #endregion

        #region Properties

        public string Name
        {
            get { return m_name; }
        }

        public DimensionTypeEnum DimensionType
        {
            get { return m_dimensionType; }
        }

        public HierarchyCollection Hierarchies
        {
            get { return m_hierarchies; }
        }

        #endregion
    }

    /// <summary>
    /// The dimensions of a cube (CubeDef.Dimensions).
    /// </summary>
    public sealed class DimensionCollection : ReadOnlyCollection<Dimension>
    {
        internal DimensionCollection(List<Dimension> dimensions) : base(dimensions)
        {
        }
    }
}

// Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient) and the OLAP server behind it:
// no OLAP server runs here and the real client cannot open a connection under Mono. Only the
// members the project calls are written; OlapServer answers the statements.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.AnalysisServices.AdomdClient
{
    /// <summary>
    /// The kind of a level; the real enumeration has more members (Time, GeoCity, ...), with these
    /// values.
    /// </summary>
    public enum LevelTypeEnum
    {
        Regular = 0,
        All = 1
    }

    /// <summary>
    /// A level of a hierarchy: its kind, how many members it has and the member properties its
    /// members carry.
    /// </summary>
    public sealed class Level
    {
        #region Members

        private string m_name;
        private LevelTypeEnum m_levelType;
        private long m_memberCount;
        private LevelPropertyCollection m_levelProperties;

        #endregion

        #region Construction

        internal Level(string name, LevelTypeEnum levelType, long memberCount, LevelPropertyCollection levelProperties)
        {
            m_name = name;
            m_levelType = levelType;
            m_memberCount = memberCount;
            m_levelProperties = levelProperties;
        }

        #endregion

        #region Properties

        public string Name
        {
            get { return m_name; }
        }

        public LevelTypeEnum LevelType
        {
            get { return m_levelType; }
        }

        /// <summary>
        /// The number of members of the level (the level's cardinality); 0 when it is not known.
        /// </summary>
        public long MemberCount
        {
            get { return m_memberCount; }
        }

        public LevelPropertyCollection LevelProperties
        {
            get { return m_levelProperties; }
        }

        #endregion
    }

    /// <summary>
    /// The levels of a hierarchy (Hierarchy.Levels).
    /// </summary>
    public sealed class LevelCollection : ReadOnlyCollection<Level>
    {
        internal LevelCollection(List<Level> levels) : base(levels)
        {
        }
    }

    /// <summary>
    /// A member property of a level, for example a product's colour.
    /// </summary>
    public sealed class LevelProperty
    {
        private string m_name;

        internal LevelProperty(string name)
        {
            m_name = name;
        }

        public string Name
        {
            get { return m_name; }
        }
    }

    /// <summary>
    /// The member properties of a level (Level.LevelProperties).
    /// </summary>
    public sealed class LevelPropertyCollection : ReadOnlyCollection<LevelProperty>
    {
        internal LevelPropertyCollection(List<LevelProperty> levelProperties) : base(levelProperties)
        {
        }
    }
}

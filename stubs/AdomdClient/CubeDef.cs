// Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient) and the OLAP server behind it:
// no OLAP server runs here and the real client cannot open a connection under Mono. Only the
// members the project calls are written; OlapServer answers the statements.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.AnalysisServices.AdomdClient
{
    /// <summary>
    /// A cube of a catalog: its dimensions (the Measures dimension among them) and its measures.
    /// </summary>
    public sealed class CubeDef
    {
        #region Members

        private string m_name;
        private DimensionCollection m_dimensions;
        private MeasureCollection m_measures;

        #endregion

        #region Construction

        internal CubeDef(string name, DimensionCollection dimensions, MeasureCollection measures)
        {
            m_name = name;
            m_dimensions = dimensions;
            m_measures = measures;
        }

        #endregion

        #region Properties

        public string Name
        {
            get { return m_name; }
        }

        public DimensionCollection Dimensions
        {
            get { return m_dimensions; }
        }

        public MeasureCollection Measures
        {
            get { return m_measures; }
        }

        #endregion
    }

    /// <summary>
    /// The cubes of the catalog a connection is open on (AdomdConnection.Cubes).
    /// </summary>
    public sealed class CubeCollection : ReadOnlyCollection<CubeDef>
    {
        internal CubeCollection(List<CubeDef> cubes) : base(cubes)
        {
        }

        /// <summary>
        /// The cube of the given name; like the real collection, throws when there is none.
        /// </summary>
        public CubeDef this[string name]
        {
            get
            {
                foreach (CubeDef cube in this)
                {
                    if (string.Equals(cube.Name, name, StringComparison.OrdinalIgnoreCase))
                        return cube;
                }
                throw new ArgumentException("The catalog has no cube named \"" + name + "\".", "name");
            }
        }
    }
}

// Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient) and the OLAP server behind it:
// no OLAP server runs here and the real client cannot open a connection under Mono. Only the
// members the project calls are written; OlapServer answers the statements.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.AnalysisServices.AdomdClient
{
    /// <summary>
    /// A measure of a cube. Properties holds the server's further columns for it, among them
    /// DEFAULT_FORMAT_STRING.
    /// </summary>
    public sealed class Measure
    {
        #region Members

        private string m_name;
        private string m_units;
        private PropertyCollection m_properties;

        #endregion

        #region Construction

        internal Measure(string name, string units, PropertyCollection properties)
        {
            m_name = name;
            m_units = units;
            m_properties = properties;
        }

        #endregion

        #region Properties

        public string Name
        {
            get { return m_name; }
        }

        public string Units
        {
            get { return m_units; }
        }

        public PropertyCollection Properties
        {
            get { return m_properties; }
        }

        #endregion
    }

    /// <summary>
    /// The measures of a cube (CubeDef.Measures).
    /// </summary>
    public sealed class MeasureCollection : ReadOnlyCollection<Measure>
    {
        internal MeasureCollection(List<Measure> measures) : base(measures)
        {
        }
    }

    /// <summary>
    /// A named value the server gives for a metadata object.
    /// </summary>
    public sealed class Property
    {
        private string m_name;
        private object m_value;

        internal Property(string name, object value)
        {
            m_name = name;
            m_value = value;
        }

        public string Name
        {
            get { return m_name; }
        }

        public object Value
        {
            get { return m_value; }
        }
    }

    /// <summary>
    /// The properties of a metadata object (Measure.Properties).
    /// </summary>
    public sealed class PropertyCollection
    {
        private List<Property> m_properties;

        internal PropertyCollection(List<Property> properties)
        {
            m_properties = properties;
        }

        /// <summary>
        /// The property of the given name, or null when there is none.
        /// </summary>
        public Property Find(string name)
        {
            foreach (Property property in m_properties)
            {
                if (string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase))
                    return property;
            }
            return null;
        }
    }
}

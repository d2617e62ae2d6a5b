using System.Xml;
using System.Xml.Serialization;

using Jalrelix.Utility;
using Jalrelix.Logic;
using Jalrelix.Syntax;

namespace Jalrelix.DomainModelling
{
    /// <summary>
	/// A D-Lite property is any column in the star or snowflake that describes an entity but is not
	/// in the hierarchical part of the model itself.  For instance, Product.Name or Territory.SalesRep.
	/// </summary>
    public class Property {
        [XmlAttribute]
        public readonly string Name;

        internal Property(string name) {
            Name = name;
        }

        internal Property(XmlNode node) {
            // Throws if the name attribute is absent; it is required.
            Name = node.Attributes[XmlConst.name].Value;
        }
    }
}

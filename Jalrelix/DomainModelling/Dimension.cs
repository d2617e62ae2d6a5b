using System.Collections.Generic;
using System.Xml;

using Jalrelix.Utility;
using Jalrelix.Syntax;
using Jalrelix.Logic;

namespace Jalrelix.DomainModelling
{
    /// <summary>
	/// A dimension constrains the Measures that can be in a cube, and represents the D-Lite domain concept.
	/// </summary>
    public class Dimension {
        // ---------------------------------------------------------------
        /// <summary>
		/// This provides access to the list of data-grids.  Note that this list is unmodifiable to
		/// preserve the structural form of the domain.  If you want to make a modifiable list	for
		/// local updates you can consider the following pseudo-code:
		/// GroupList modifiableList = new ArrayList(GroupList.Values);
		/// </summary>
		public readonly IEnumerable<Hierarchy> Hierarchies;

        /// <summary>
		/// familiar name will be the last element in the subject, such as [Product]
		/// </summary>
        public readonly string Name;

        // ---------------------------------------------------------------
        internal Dimension(XmlNode node) {
            // The name is required; a missing attribute throws here.
            Name = node.Attributes[XmlConst.name].Value;
            List<Hierarchy> hierarchies = new List<Hierarchy>();
            XmlNodeList hSets = node.SelectNodes(XmlConst.Hierarchy);
            foreach (XmlNode hSet in hSets) {
                // Hierarchy order follows the document; the model builders use only the first.
                hierarchies.Add(new Hierarchy(hSet, this));
            }
            Hierarchies = hierarchies;
        }
    }
}

using System.Collections.Generic;
using System.Xml;

using Jalrelix.Utility;
using Jalrelix.Syntax;
using Jalrelix.Logic;

namespace Jalrelix.DomainModelling
{
    /// <summary>
	/// A level represents a node in a cross-tab spreadsheet that contains members -- a star, product, and community.
	/// </summary>
    public class Level {
        // ---------------------------------------------------------------
        /// <summary>
		/// familiar name will be the last element in the subject, such as [Product]
		/// </summary>
		public readonly string Name;

        /// <summary>
		/// Returns the list of properties that this level possess.
		/// </summary>
        public readonly IEnumerable<Property> Properties;

        /// <summary>
		/// This is the parent of the structural tree, representing the subject grouping.
		/// </summary>
		public readonly Hierarchy ParentHierarchy;

        /// <summary>
		/// This is the max number of instances of this level.  It's used to guess entity creation
		/// semantics.  This member is optional, and if not present will default to zero which is a
		/// statement that we don't know how many members there are at this level.
		/// </summary>
		public readonly long EstimatedNumberOfMembers;

        // ---------------------------------------------------------------
        internal Level(XmlNode node, Hierarchy parent) {
            ParentHierarchy = parent;
            Name = node.Attributes[XmlConst.name].Value;
            // The attribute is optional and 0 means unknown; a non-numeric value makes long.Parse
            // throw.
            if (node.Attributes[XmlConst.estimatedNumberOfMembers] != null) {
                EstimatedNumberOfMembers = long.Parse(node.Attributes[XmlConst.estimatedNumberOfMembers].Value);
            }
            else {
                EstimatedNumberOfMembers = 0;
            }
            List<Property> properties = new List<Property>();
            // Only direct Property children are read, in document order.
            XmlNodeList proNodes = node.SelectNodes(XmlConst.CubeProperty);
            foreach (XmlNode propNode in proNodes) {
                properties.Add(new Property (propNode));
            }
            Properties = properties;
        }
    }
}

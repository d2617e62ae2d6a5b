using System;
using System.Collections.Generic;
using System.Xml;

using Jalrelix.Utility;
using Jalrelix.Syntax;

namespace Jalrelix.DomainModelling
{
    /// <summary>
	/// A hierarchy represents a cross-tabs data-gridline, and maps to a column in a star or snowflake.
	/// </summary>
    public class Hierarchy {
        // ---------------------------------------------------------------
        /// <summary>
		/// familiar name will be the last element in the subject, such as [Product]
		/// </summary>
		public readonly string Name;

        /// <summary>
		/// This provides access to the list of levels.  Note that this list is unmodifiable to
		/// preserve the structural form of the group.  If you want to make a modifiable list for local
		/// updates you can consider the following pseudo-code:
		/// LevelList modifiableList = new ArrayList(levelList.Values);
		/// </summary>
        public readonly IEnumerable<Level> Levels;

        /// <summary>
		/// This is the parent of the structural tree, representing all the available subject,
		/// properties, and hierarchies in the structural-form of the model.
		/// </summary>
		public readonly Dimension ParentDimension;

        /// <summary>
        /// true if the user requested that this hierarchy have an all member
        /// </summary>
        public readonly bool HasAllMember;

		internal Hierarchy(XmlNode node, Dimension parent) {
            ParentDimension = parent;
            // A missing name becomes "", which GetFullLevelName treats as an unnamed hierarchy.
            if (node.Attributes[XmlConst.name] == null) {
                Name = "";
            }
            else {
                Name = node.Attributes[XmlConst.name].Value;
            }
            if (node.Attributes["hasAll"] == null) {
                HasAllMember = false;
            }
            else {
                // Boolean.Parse accepts only true or false, case ignored; other text throws.
                HasAllMember = Boolean.Parse(node.Attributes["hasAll"].Value);
            }

            List<Level> levels = new List<Level>();
            foreach (XmlNode levelNode in node.SelectNodes(XmlConst.CubeLevel)) {
                // Each level gets this hierarchy as parent, which full level names rely on.
                levels.Add(new Level(levelNode, this));
            }
            Levels = levels;
        }
    }
}

/*
 * Describes a level under either a hierarchy or another level, and renders it as the hierarchy's
 * text joined by a dot to the quoted level name.
 */
namespace Jalrelix.MDXAlgebra {
	public class MDXLevelProperDesc : MDXLevelDesc {
		/// <summary>
		/// Builds the level under a hierarchy, appends it to the caller's list and returns it.
		/// </summary>
		public static MDXLevelProperDesc AddNew(System.Collections.Generic.List<MDXLevelDesc> levelDescs, string name, MDXHierarchyDesc parent) {
			var desc = new MDXLevelProperDesc(name, parent);
			levelDescs.Add(desc);
			return desc;
		}
		public MDXLevelProperDesc(string name, MDXHierarchyDesc parent) : base(name, parent) { }

		public static MDXLevelProperDesc AddNew(System.Collections.Generic.List<MDXLevelDesc> levelDescs, string name, MDXLevelProperDesc parent) {
			var desc = new MDXLevelProperDesc(name, parent);
			levelDescs.Add(desc);
			return desc;
		}
		public MDXLevelProperDesc(string name, MDXLevelProperDesc parent) : base(name, parent) { }

		public override string ToString() {
			return HierarchyDesc.ToString()+"."+MDXExpression.Quote(Name);
		}
	}
}

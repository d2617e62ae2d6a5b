/*
 * Describes a dimension as a level built with a null parent, whose MDX text is only its quoted
 * name.
 */
namespace Jalrelix.MDXAlgebra {
	public class MDXDimensionDesc : MDXLevelDesc {
		public static MDXDimensionDesc AddNew(System.Collections.Generic.List<MDXLevelDesc> levelDescs, string name) {
			var desc = new MDXDimensionDesc(name);
			levelDescs.Add(desc);
			return desc;
		}
		public MDXDimensionDesc(string name) : base(name, null) { }

		public override string ToString() {
			return MDXExpression.Quote(Name);
		}
	}
}

/*
 * Names two keys for relation properties, both about group-by handling.
 */
namespace Jalrelix.DomainModelling
{
	public enum RelationPropertyKeyEnum
	{
		IsGroupByRelation,		
		RequiresRelativeClauseForGroupBy
	}
}

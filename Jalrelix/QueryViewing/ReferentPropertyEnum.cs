/*
 * Lists properties a referent can have, such as being free or aggregated.
 */
namespace Jalrelix.QueryViewing
{
	public enum ReferentPropertyEnum
	{
		IsFree,
		IsViewTopic,
		IsViewGroupBy,
		IsViewFunction,
		IsAggregated,
		IsGroupByDrillable,
		IsTopicChangeable,
		IsScopeCount
	}
}

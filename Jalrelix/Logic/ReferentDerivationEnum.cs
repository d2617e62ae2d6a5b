/*
 * Ways a referent can be derived, from None through counts, aggregation and join helpers, and
 * totals to reference kinds.
 */
namespace Jalrelix.Logic
{
	public enum ReferentDerivationEnum
	{
		None,
		ScopeCount,
		RestrictionCount,
		AggregationIntermediateSum,
		AggregationHelper,
		LeftJoinCoalesceHelper,
		Singleton,
		FullSet,
		AnySet,
		Count,
		Number,
		SubTotal,
		Total,
		REFERENCE,
		BASIC_COUNTED_REFENCE,
		COUNT_WHOSE_TOPIC_IS_REFERENCED
	}
}

/*
 * A binary predicate, described by the multiplicity and unary predicate at its head end and at its
 * modifier end.
 */
namespace Jalrelix.Logic
{
	public interface IBinaryPredicate
	{
		MultiplicityEnum HeadMultiplicity { get; }
		IUnaryPredicate HeadUnaryPredicate { get; }
		MultiplicityEnum ModifierMultiplicity { get; }
		IUnaryPredicate ModifierUnaryPredicate { get; }
	}
}

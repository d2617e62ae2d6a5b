/*
 * The multiplicity values used for the head and modifier ends of a binary predicate.
 */
namespace Jalrelix.Logic
{
	public enum MultiplicityEnum {One, Many, Zero, ManyOpt}
}

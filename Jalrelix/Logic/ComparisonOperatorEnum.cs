/*
 * Comparison operators, from ordering and equality to Is, Matching and NumericEQ.
 */
namespace Jalrelix.Logic
{
	public enum ComparisonOperatorEnum {LessThan, LessThanOrEqualTo, EqualTo, Is, NotEqualTo, MoreThanOrEqualTo, MoreThan, Matching, NumericEQ}
}

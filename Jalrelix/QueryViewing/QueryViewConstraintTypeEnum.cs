/*
 * Names the two kinds of constraint: a new dimension or an OR constraint.
 */
namespace Jalrelix.QueryViewing
{
	public enum QueryViewConstraintTypeEnum
	{
		NewDimension,
		OrConstraint
	}
}

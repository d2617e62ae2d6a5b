/*
 * Extends a frame with the position it holds within a query.
 */
namespace Jalrelix.Querying
{
	public interface IQueryFrame : IFrame
	{
		int PositionInQuery { get; }
	}
}

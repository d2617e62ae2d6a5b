/*
 * Names the report sections; their order sets FieldPresentation's sort order.
 */
namespace Jalrelix.QueryViewing
{
	public enum SectionEnum
	{
		Header,
		Detail,
		Footer
	}
}

/*
 * Contract for objects that supply an MDX expression through a read-only property.
 */
namespace Jalrelix.MDXAlgebra
{
    public interface IMDXExpressionFactory
    {
        MDXExpression Expression { get; }
    }
}

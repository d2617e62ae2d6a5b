/*
 * Contract for turning an MDX expression into its textual query form.
 */
using System;

namespace Jalrelix.MDXAlgebra
{
    public interface IMDXExpressionToStringConvertor
    {
        string Convert(MDXExpression mdxExpression);
    }
}

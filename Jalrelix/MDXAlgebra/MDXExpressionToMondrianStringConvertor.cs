/*
 * Produces MDX text for Mondrian by relying entirely on each expression's own ToString rendering.
 */
using System;

namespace Jalrelix.MDXAlgebra
{
    public class MDXExpressionToMondrianStringConvertor : IMDXExpressionToStringConvertor
    {
        #region IMDXExpressionToStringConvertor Members

        public string Convert(MDXExpression mdxExpression)
        {
            return mdxExpression.ToString();
        }

        #endregion
    }
}

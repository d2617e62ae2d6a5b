/*
 * Base for tree walks that produce a T for each MDX expression. Subclasses supply one Visit per
 * node kind, and the protected overload lets each expression pick the matching one.
 */
using System.Collections.Generic;

namespace Jalrelix.MDXAlgebra
{
    public abstract class MDXExpressionVisitor<T>
    {
        public abstract T Visit(MDXDimensionExpression dimension);
        public abstract T Visit(MDXLevelExpression level);
        public abstract T Visit(MDXConstant mdxConstant);
        public abstract T Visit(MDXFunctionTerm mdxFunctionTerm);
        public abstract T Visit(MDXMemberExpression mdxMemberExpression);
        
        protected T Visit(MDXExpression mdxExpression)
        {
            return mdxExpression.Visit(this);
        }

        /// <summary>
        /// Results come back in the same order as the input expressions.
        /// </summary>
        public IList<T> VisitList(IEnumerable<MDXExpression> expressions)
        {
            List<T> result = new List<T>();
            foreach (MDXExpression expression in expressions)
                result.Add(Visit(expression));
            return result;
        }
    }
}

/*
 * Tests whether a given expression occurs anywhere within an MDX expression tree, comparing nodes
 * by equality. Leaf nodes match only when equal to the target; a function term matches if it
 * equals the target or if any argument, searched recursively, contains it.
 */
using System;

namespace Jalrelix.MDXAlgebra
{
    public class MDXSubexpressionChecker : MDXExpressionVisitor<bool>
    {
        readonly MDXExpression m_subexpression;

        public MDXSubexpressionChecker(MDXExpression subexpression)
        {
            m_subexpression = subexpression;
        }

        public bool IsContainedIn(MDXExpression mdxExpression)
        {
            return Visit(mdxExpression);
        }

        public override bool Visit(MDXDimensionExpression dimension)
        {
            return dimension.Equals(m_subexpression);
        }

        public override bool Visit(MDXLevelExpression level)
        {
            return level.Equals(m_subexpression);
        }

        public override bool Visit(MDXConstant mdxConstant)
        {
            return mdxConstant.Equals(m_subexpression);
        }

        public override bool Visit(MDXFunctionTerm mdxFunctionTerm)
        {
            if (mdxFunctionTerm.Equals(m_subexpression))
            {
                return true;
            }
            // The search stops at the first matching argument, so Plus(L, Minus(L, 1)) returns
            // true as soon as the first L is seen.
            foreach (MDXExpression expression in mdxFunctionTerm.Args)
            {
                if (Visit(expression))
                {
                    return true;
                }
            }
            return false;
        }

        public override bool Visit(MDXMemberExpression mdxMemberExpression)
        {
            return mdxMemberExpression.Equals(m_subexpression);
        }
    }
}

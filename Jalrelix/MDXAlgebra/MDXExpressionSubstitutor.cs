/*
 * Rebuilds an MDX expression tree with every occurrence of one expression replaced by another,
 * matching by equality rather than by reference. Leaf nodes are swapped whole when they equal the
 * old expression and otherwise returned as they are; function terms are either swapped whole or
 * rebuilt from their transformed arguments. The input tree is not altered, and the replacement
 * expression is not searched again.
 */
using System;
using System.Collections.Generic;

namespace Jalrelix.MDXAlgebra
{
    public class MDXExpressionSubstitutor : MDXExpressionVisitor<MDXExpression>
    {
        readonly MDXExpression m_oldExpression;
        readonly MDXExpression m_newExpression;
        public MDXExpressionSubstitutor(MDXExpression oldExpression, MDXExpression newExpression)
        {
            m_oldExpression = oldExpression;
            m_newExpression = newExpression;
        }
        public MDXExpression Replace(MDXExpression expression)
        {
            return Visit(expression);
        }
        public override MDXExpression Visit(MDXDimensionExpression dimension)
        {
            return Substitute(dimension);
        }

        public override MDXExpression Visit(MDXLevelExpression level)
        {
            return Substitute(level);
        }

        public override MDXExpression Visit(MDXConstant mdxConstant)
        {
            return Substitute(mdxConstant);
        }

        public override MDXExpression Visit(MDXFunctionTerm mdxFunctionTerm)
        {
            // A matching term is replaced as a whole, without descending into its arguments.
            if (mdxFunctionTerm.Equals(m_oldExpression))
            {
                return m_newExpression;
            }
            List<MDXExpression> args = new List<MDXExpression>();
            foreach (MDXExpression expression in mdxFunctionTerm.Args)
            {
                args.Add(Visit(expression));
            }
            // For example, replacing level L with constant 1 in Plus(L, 2) gives a new Plus(1, 2),
            // while the argument 2 is reused unchanged.
            return new MDXFunctionTerm(mdxFunctionTerm.MDXFunction, args);
        }

        public override MDXExpression Visit(MDXMemberExpression mdxMemberExpression)
        {
            return Substitute(mdxMemberExpression);
        }


        MDXExpression Substitute(MDXExpression expression)
        {
            if (expression.Equals(m_oldExpression))
            {
                return m_newExpression;
            }
            return expression;
        }
    }
}

/*
 * Supplies one fixed MDX expression given at construction; every read of Expression returns that
 * same instance.
 */
namespace Jalrelix.MDXAlgebra
{
    public class SimpleMDXExpressionFactory : IMDXExpressionFactory
    {
        MDXExpression m_mdxExpression;
        public SimpleMDXExpressionFactory(MDXExpression mdxExpression)
        {
            this.m_mdxExpression = mdxExpression;
        }
        /// <summary>
        /// Property.
        /// </summary>
        public MDXExpression Expression
        {
            get { return m_mdxExpression; }
        }
    }
}

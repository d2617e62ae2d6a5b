/*
 * Wraps a level descriptor as a leaf MDX expression whose hash, ordering and text all come from
 * that descriptor.
 */
using System;

namespace Jalrelix.MDXAlgebra
{
    /// <summary>
    /// Summary description for MDXLevelExpression.
    /// </summary>
    public class MDXLevelExpression : MDXExpression
    {
        MDXLevelDesc m_levelDesc;

        public MDXLevelExpression(MDXLevelDesc levelDesc)
        {
            this.m_levelDesc = levelDesc;
        }

        public MDXLevelDesc LevelDesc
        {
            get { return m_levelDesc; }
        }

        internal override T Visit<T>(MDXExpressionVisitor<T> mdxExpressionVisitor)
        {
            return mdxExpressionVisitor.Visit(this);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ m_levelDesc.GetHashCode();
        }
        public override int CompareTo(Object obj)
        {
            int result = base.CompareTo(obj);
            if (result != 0)
            {
                return result;
            }
            MDXLevelExpression rhs = (obj as MDXLevelExpression);
            // Ordering uses the rendered descriptor text with the default culture-sensitive string
            // comparison, so two expressions whose descriptors render alike compare as equal here.
            return m_levelDesc.ToString().CompareTo(rhs.m_levelDesc.ToString());
        }
        public override string ToString()
        {
            // Rendering is left entirely to the descriptor's own ToString.
            return this.m_levelDesc.ToString();
        }
    }
}

namespace Jalrelix.MDXAlgebra
{
    public class MDXDimensionExpression : MDXExpression
    {
        private string m_name;

        public MDXDimensionExpression(string name)
        {
            m_name = name;
        }

        public string Name
        {
            get
            {
                return m_name;
            }
        }

        /// <summary>
        /// Double dispatch: hands this node to the visitor's overload for dimension expressions and
        /// returns its result.
        /// </summary>
        internal override T Visit<T>(MDXExpressionVisitor<T> mdxExpressionVisitor)
        {
            return mdxExpressionVisitor.Visit(this);
        }

        public override int GetHashCode()
        {
            // Combines the base hash with the name's hash by XOR, so dimensions differing only in
            // name usually hash differently.
            return base.GetHashCode() ^ m_name.GetHashCode();
        }

        public override int CompareTo(object obj)
        {
            // A nonzero base result decides the order; only ties fall through to the name
            // comparison.
            int ret = base.CompareTo(obj);
            if (ret != 0)
            {
                return ret;
            }
            MDXDimensionExpression other = obj as MDXDimensionExpression;
            // string.CompareTo is culture-sensitive, not ordinal.
            return m_name.CompareTo(other.m_name);
        }

        public override string ToString()
        {
            // Renders the name through MDXExpression.Quote rather than raw.
            return MDXExpression.Quote(m_name);
        }
    }
}

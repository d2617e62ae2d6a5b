/*
 * Wraps a single comparable value as a leaf MDX expression and renders it as MDX text. The value
 * is fixed at construction, with integers widened to double, and hashing, comparison and rendering
 * all work from that stored value. Visitors reach it through the same Visit dispatch as the other
 * expression nodes.
 */
using System;
using Jalrelix.Utility;

namespace Jalrelix.MDXAlgebra
{
    /// <summary>
    /// Summary description for MDXConstant.
    /// </summary>
    [Serializable]
    public class MDXConstant
        : MDXExpression
    {
        IComparable m_value;

        /// <summary>
        /// Constructor.
        /// </summary>
        public MDXConstant(IComparable value)
        {
            m_value = value;
            if (m_value is int)
            {
                // Widening means new MDXConstant(3) holds 3.0 as a double, so it hashes and
                // compares like a constant built from 3.0.
                m_value = (double)(int)m_value;
            }
        }

        /// <summary>
        /// Property.
        /// </summary>
        public IComparable Value
        {
            get { return m_value; }
        }

        internal override T Visit<T>(MDXExpressionVisitor<T> mdxExpressionVisitor)
        {
            return mdxExpressionVisitor.Visit(this);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ m_value.SafeHash();
        }
        public override int CompareTo(Object obj)
        {
            int result = base.CompareTo(obj);
            if (result != 0)
            {
                return result;
            }
            MDXConstant rhs = (obj as MDXConstant);
            return m_value.SafeCompare(rhs.m_value);
        }
        public override string ToString()
        {
            if (m_value == null)
            {
                return "null";
            }
            // A boolean value renders as a comparison that MDX can evaluate as a condition, true
            // as a tautology and false as a contradiction.
            if (m_value.Equals(true))
            {
                return "(1=1)";
            }
            if (m_value.Equals(false))
            {
                return "(1=0)";
            }
            if (m_value is string)
            {
                return "Cast(" + QuoteString(m_value as string) + " AS STRING)";
            }
            // Invariant culture keeps the decimal separator a period, so 2.5 renders as 2.5 in
            // every locale.
            return Convert.ToString(m_value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}

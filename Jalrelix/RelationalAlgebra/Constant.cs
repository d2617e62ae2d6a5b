/*
 * Wraps a literal IComparable value, which may be null, as a leaf that ExpressionMapper returns
 * unchanged and that contributes no column names.
 */
using System;
using Jalrelix.Utility;

namespace Jalrelix.RelationalAlgebra
{
	[Serializable()]
	public class Constant : Expression
	{
		private IComparable m_value;

		public Constant(IComparable value)
		{
			m_value = value;
		}

		public IComparable Value
		{
			get { return m_value; }
		}

		public override T Visit<T>(ExpressionVisitor<T> expressionVisitor)
		{
			return expressionVisitor.Visit(this);
		}

		public override string ToString()
		{
			return m_value == null ? "null" : m_value.ToString();
		}
	}

}

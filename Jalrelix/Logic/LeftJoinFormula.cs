using Jalrelix.Utility;

namespace Jalrelix.Logic
{
	/// <summary>
	/// This formula represents a left join on common mIndices.  
	/// This relationship is neither commutative nor associative.
	/// </summary>
	public class LeftJoinFormula : Formula
	{
		/// <summary>
		/// Formula constructor.
		/// </summary>
		/// <param name="left"></param>
		/// <param name="right"></param>
		public LeftJoinFormula(Formula left, Formula right)
		{
			// Nulls are rejected here, and FormulaBuilder.CreateLeftJoin replaces a null left side
			// with true.
			if (left == null)
			{
				throw new System.ArgumentNullException("left");
			}
			if (right == null)
			{
				throw new System.ArgumentNullException("right");
			}
			m_left = left;
			m_right = right;
		}
		
		/// <summary>
		/// The left formula.
		/// </summary>
		public Formula Left
		{
			get
			{
				return m_left;
			}
		}
		
		/// <summary>
		/// The right formula.
		/// </summary>
		public Formula Right
		{
			get
			{
				return m_right;
			}
		}
		
		/// <summary>
		/// Accept a visitor.
		/// </summary>
		/// <param name="formulaVisitor"></param>
		/// <returns></returns>
		public override T Visit<T>(FormulaVisitor<T> formulaVisitor)
		{
			return formulaVisitor.Visit(this);
		}
		
		/// <summary>
		/// ToString method.
		/// </summary>
		/// <returns>String description.</returns>
		public override string ToString()
		{
			return ("left join" + "\n" + m_left.ToString() + "\n" + m_right.ToString()).IndentNewLines();
		}
		
		/// <summary>
		/// The left formula expression.
		/// </summary>
		private Formula m_left;
		
		/// <summary>
		/// The right formula expression.
		/// </summary>		
		private Formula m_right;
	}
}

using Jalrelix.Utility;

namespace Jalrelix.Logic
{
	/// <summary>
	/// This formula represents a natural join on common mIndices.  
	/// This relationship is commutative and associative, so  
	/// multiple natural joins can be expressed by nesting j formulas.
	/// </summary>
	public class JoinFormula : Formula
	{
		/// <summary>
		/// Formula constructor.
		/// </summary>
		/// <param name="left"></param>
		/// <param name="right"></param>
		public JoinFormula(Formula left, Formula right)
		{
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
			// Prints "join" with both sides on the lines below it, then indents the block.
			return ("join" + "\n" + m_left.ToString() + "\n" + m_right.ToString()).IndentNewLines();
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

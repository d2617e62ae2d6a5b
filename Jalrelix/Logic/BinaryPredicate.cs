namespace Jalrelix.Logic
{
	/// <summary>
	/// A binary predicate.
	/// </summary>
	public class BinaryPredicate : Formula
	{
		/// <summary>
		/// BinaryPredicate constructor.
		/// </summary>
		/// <param name="predicate"></param>
		/// <param name="headReferent"></param>
		/// <param name="modifierReferent"></param>
		public BinaryPredicate(IBinaryPredicate predicate,
							   Referent headReferent,
							   Referent modifierReferent)
		{
			m_predicate = predicate;
			m_headReferent = headReferent;
			m_modifierReferent = modifierReferent;
		}
		
		/// <summary>
		/// The database relation.
		/// </summary>
		public IBinaryPredicate DbRelation
		{
			get
			{
				return m_predicate;
			}
		}
		
		/// <summary>
		/// The head referent.
		/// </summary>
		public Referent HeadReferent
		{
			get
			{
				return m_headReferent;
			}
		}
		
		/// <summary>
		/// The modifier referent.
		/// </summary>
		public Referent ModifierReferent
		{
			get
			{
				return m_modifierReferent;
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
			// Prints as (binary predicate head modifier).
			return "(binary " + m_predicate.ToString() + " " + m_headReferent + " " + m_modifierReferent + ")";
		}
		
		/// <summary>
		/// The database relation.
		/// </summary>
		private IBinaryPredicate m_predicate;
		
		/// <summary>
		/// The head referent.
		/// </summary>
		private Referent m_headReferent;
		
		/// <summary>
		/// The modifier referent.
		/// </summary>
		private Referent m_modifierReferent;
	}
}

namespace Jalrelix.Logic
{
	/// <summary>
	/// An unary predicate.
	/// </summary>
	public class UnaryPredicateFormula : Formula
	{
		/// <summary>
		/// UnaryPredicate constructor.
		/// </summary>
		/// <param name="predicate"></param>
		/// <param name="referent"></param>
		public UnaryPredicateFormula(IUnaryPredicate predicate,
									 Referent referent)
		{
			m_predicate = predicate;
			m_referent = referent;
		}

		/// <summary>
		/// The database entity.
		/// </summary>
		public IUnaryPredicate Predicate
		{
			get
			{
				return m_predicate;
			}
		}
		
		/// <summary>
		/// The referent to test.
		/// </summary>
		public Referent Referent
		{
			get
			{
				return m_referent;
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
			// Only the predicate's Name is printed, not its full string.
			return "(unary " + m_predicate.Name + " " + m_referent + ")";
		}
		
		/// <summary>
		/// The database entity.
		/// </summary>
		private IUnaryPredicate m_predicate;
		
		/// <summary>
		/// The referent to test.
		/// </summary>
		private Referent m_referent;
	}
}

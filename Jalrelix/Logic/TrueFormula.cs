namespace Jalrelix.Logic
{
	/// <summary>
	/// A formula that's always true.
	/// </summary>
	public class TrueFormula : Formula
	{
		/// <summary>
		/// The one shared instance; the private constructor keeps it single, so reference equality
		/// works for true.
		/// </summary>
		private static readonly TrueFormula m_formula = new TrueFormula();
		
		/// <summary>
		/// Get an instance of this class.  Since this class is immutable and is used in a ton of places,
		/// we reuse the same instance.
		/// </summary>
		/// <returns></returns>
		public static TrueFormula GetInstance()
		{
			return m_formula;
		}

		/// <summary>
		/// TrueFormula constructor.
		/// </summary>
		private TrueFormula()
		{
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
			return "true";
		}
	}
}

using Jalrelix.Utility;

namespace Jalrelix.Logic
{
	/// <summary>
	/// The type Formula returns when it visits the formula.
	/// </summary>
	public abstract class FormulaVisitor<T>
	{
		/// <summary>
		/// Visit the formula.
		/// </summary>
		public abstract T Visit(TrueFormula trueFormula);
		
		/// <summary>
		/// Visit the formula.
		/// </summary>
		public abstract T Visit(UnaryPredicateFormula unaryPredicateFormula);
		
		/// <summary>
		/// Visit the formula.
		/// </summary>
		public abstract T Visit(BinaryPredicate binaryPredicate);
		
		/// <summary>
		/// Visit the formula.
		/// </summary>
		/// <param name="comparisonFormula"></param>
		/// <returns></returns>
		public abstract T Visit(ComparisonFormula comparisonFormula);
		
		/// <summary>
		/// Visit the formula.
		/// </summary>
		public abstract T Visit(AggregationFormula aggregateFormula);

		/// <summary>
		/// Visit the formula.
		/// </summary>
		/// <param name="constraintFormula"></param>
		/// <returns></returns>
		public abstract T Visit(ConstraintFormula constraintFormula);
		
		/// <summary>
		/// Visit the formula.
		/// </summary>
		public abstract T Visit(ProjectionFormula projectionFormula);
		
		/// <summary>
		/// Visit the formula.
		/// </summary>
		public abstract T Visit(JoinFormula joinFormula);
		
		/// <summary>
		/// Visit the formula.
		/// </summary>
		public abstract T Visit(OrFormula orFormula);

		/// <summary>
		/// Visit the formula.
		/// </summary>
		/// <param name="leftJoinFormula"></param>
		/// <returns></returns>
		public abstract T Visit(LeftJoinFormula leftJoinFormula);
		
		/// <summary>
		/// Visit the formula.
		/// </summary>
		/// <param name="formula"></param>
		/// <returns></returns>
		protected virtual T Visit(Formula formula)
		{
			// Double dispatch: the formula calls back into the typed overload that matches it.
			return formula.Visit(this);
		}
	}
}

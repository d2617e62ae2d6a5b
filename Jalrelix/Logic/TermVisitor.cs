namespace Jalrelix.Logic
{
	/// <summary>
	/// The type Term returns as the value of its visit method.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public abstract class TermVisitor<T>
	{
		/// <summary>
		/// Visit a term constant.
		/// </summary>
		/// <returns></returns>
		public abstract T Visit(ConstantTerm constantTerm);
		
		/// <summary>
		/// Visit a referent/function term.
		/// </summary>
		/// <param name="referentFunctionTerm"></param>
		/// <returns></returns>
		public abstract T Visit(ReferentFunctionTerm referentFunctionTerm);
		
		/// <summary>
		/// Visit a value/operator term.
		/// </summary>
		/// <param name="valueFunctionTerm"></param>
		/// <returns></returns>
		public abstract T Visit(ValueFunctionTerm valueFunctionTerm);
		
		/// <summary>
		/// Visit an expression
		/// </summary>
		/// <param name="expression"></param>
		/// <returns></returns>
		protected T Visit(Term expression)
		{
			// Double dispatch: the term picks the matching abstract overload, so subclasses never
			// switch on type themselves.
			return expression.Visit(this);
		}
	}
}

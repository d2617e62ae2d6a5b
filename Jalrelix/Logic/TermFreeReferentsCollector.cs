using Jalrelix.Utility;

namespace Jalrelix.Logic
{
	/// <summary>
	/// AST visitor to collect associated free referents in terms.
	/// </summary>
	public class TermFreeReferentsCollector : TermVisitor<Set<Referent>>
	{
		/// <summary>
		/// Collect the free referents in a term.
		/// </summary>
		/// <param name="term"></param>
		/// <returns></returns>
		public Set<Referent> Collect(Term term)
		{
			// Every ReferentFunctionTerm in the tree adds its referent; constants add none.
			return Visit(term);
		}

		/// <summary>
		/// TermVisitor accept method.
		/// </summary>
		/// <param name="constantTerm"></param>
		/// <returns></returns>
		public override Set<Referent> Visit(ConstantTerm constantTerm)
		{			
			return new Set<Referent>();
		}

		/// <summary>
		/// TermVisitor accept method.
		/// </summary>
		/// <param name="valueFunctionTerm"></param>
		/// <returns></returns>
		public override Set<Referent> Visit(ValueFunctionTerm valueFunctionTerm)
		{
			Set<Referent> result = new Set<Referent>();
			
			foreach (Term term in valueFunctionTerm.Args)
			{
				// Arguments are visited recursively, so referents in nested function terms are
				// gathered too.
				result.AddRange(Visit(term));
			}
			return result;
		}
		
		/// <summary>
		/// TermVisitor accept method.
		/// </summary>
		/// <param name="referentFunctionTerm"></param>
		/// <returns></returns>
		public override Set<Referent> Visit(ReferentFunctionTerm referentFunctionTerm)
		{
			Set<Referent> result = new Set<Referent>();
			result.Add(referentFunctionTerm.Referent);
			return result;
		}
	}
}

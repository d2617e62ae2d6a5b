/*
 * Collects the referents a formula mentions by walking it recursively: leaves add their own
 * referents, comparison formulas hand their terms to TermFreeReferentsCollector, and composite
 * nodes merge the sets of their children. Each case builds or returns a fresh set, so the caller
 * may extend it.
 */
using Jalrelix.Utility;

namespace Jalrelix.Logic
{
	/// <summary>
	/// AST visitor to collect associated free referents in formulas.
	/// </summary>
	public class ReferentsCollector : FormulaVisitor<Set<Referent>>
	{
		/// <summary>
		/// Collect the free referents in a formula.
		/// </summary>
		/// <param name="formula"></param>
		/// <returns></returns>
		public Set<Referent> Collect(Formula formula)
		{
			// A null formula yields an empty set rather than throwing, so callers can pass
			// optional parts.
			if (formula == null)
			{
				return new Set<Referent>();
			}
			// The protected base Visit dispatches through formula.Visit(this) to the typed
			// overload below.
			return Visit(formula);
		}

		/// <summary>
		/// Visit true formula.
		/// </summary>
		/// <param name="trueFormula"></param>
		/// <returns></returns>
		public override Set<Referent> Visit(TrueFormula trueFormula)
		{			
			return new Set<Referent>();
		}

		public override Set<Referent> Visit(UnaryPredicateFormula unaryPredicateFormula)
		{
			Set<Referent> result = new Set<Referent>();
			result.Add(unaryPredicateFormula.Referent);
			return result;
		}
		
		public override Set<Referent> Visit(BinaryPredicate binaryPredicate)
		{
			Set<Referent> result = new Set<Referent>();
			result.Add(binaryPredicate.HeadReferent);
			result.Add(binaryPredicate.ModifierReferent);
			return result;
		}
		
		public override Set<Referent> Visit(ComparisonFormula comparisonFormula)
		{
			Set<Referent> result = new Set<Referent>();
			result.AddRange(new TermFreeReferentsCollector().Collect(comparisonFormula.HeadTerm));
			result.AddRange(new TermFreeReferentsCollector().Collect(comparisonFormula.ModifierTerm));
			return result;
		}
		
		public override Set<Referent> Visit(AggregationFormula aggregateFormula)
		{
			Set<Referent> result = new Set<Referent>();
			result.AddRange(Visit(aggregateFormula.Source));
			result.Add(aggregateFormula.AggregateReferent);
			return result;
		}

		/// <summary>
		/// Only the source is walked, so referents that appear solely in the constraint or in the
		/// bound list are left out of the result.
		/// </summary>
		public override Set<Referent> Visit(ConstraintFormula constraintFormula)
		{
			//  This formula does not generate referents.
			Set<Referent> result = Visit(constraintFormula.Source);
			return result;
		}
		
		public override Set<Referent> Visit(ProjectionFormula projectionFormula)
		{
			Set<Referent> result = Visit(projectionFormula.Source);
			result.Add(projectionFormula.Referent);
			return result;
		}
		
		public override Set<Referent> Visit(JoinFormula joinFormula)
		{
			// The set from the left child is extended in place with the right child's referents;
			// this works because each Visit returns a new set.
			Set<Referent> result = Visit(joinFormula.Left);
			result.AddRange(Visit(joinFormula.Right));
			return result;
		}
		
		public override Set<Referent> Visit(OrFormula orFormula)
		{
			Set<Referent> result = Visit(orFormula.Left);
			result.AddRange(Visit(orFormula.Right));
			return result;
		}

		public override Set<Referent> Visit(LeftJoinFormula leftJoinFormula)
		{
			Set<Referent> result = Visit(leftJoinFormula.Left);
			result.AddRange(Visit(leftJoinFormula.Right));
			return result;
		}
	}
}

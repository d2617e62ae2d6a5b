/*
 * Computes the free referents of a formula tree by visiting it recursively. Predicate and
 * comparison leaves give the referents they mention. Join, or and left join formulas give the
 * union of both sides. Aggregation, constraint and projection formulas remove the referents they
 * bind and, except for constraints, add the referent they introduce.
 */
using System.Collections.Generic;
using Jalrelix.Utility;

namespace Jalrelix.Logic
{
	public class FreeReferentsCollector: FormulaVisitor<Set<Referent>>
	{
		/// <summary>
		/// Example: if formula has free {x, y} and otherFormula has free {y}, the result is {x}.
		/// </summary>
		public Set<Referent> FreeReferentsNotInTheOtherFormula(Formula formula, Formula otherFormula)
		{
			var freeReferents = Collect(formula);
			var otherFreeReferents = Collect(otherFormula);
			return freeReferents.Subtract(otherFreeReferents);
		}
		
		public Set<Referent> Collect(Formula formula)
		{
			// A null formula yields an empty set instead of being dispatched.
			if (formula == null)
				return new Set<Referent>();
			return Visit(formula);
		}

		public override Set<Referent> Visit(TrueFormula trueFormula)
		{
			return new Set<Referent>();
		}

		public override Set<Referent> Visit(UnaryPredicateFormula unaryPredicateFormula)
		{
			var result = new Set<Referent>();
			result.Add(unaryPredicateFormula.Referent);
			return result;
		}

		public override Set<Referent> Visit(BinaryPredicate binaryPredicate)
		{
			var result = new Set<Referent>();
			result.Add(binaryPredicate.HeadReferent);
			result.Add(binaryPredicate.ModifierReferent);
			return result;
		}

		public override Set<Referent> Visit(ComparisonFormula comparisonFormula)
		{
			var result = new Set<Referent>();
			// Comparison sides are terms rather than referents, so a separate term collector
			// gathers their referents.
			result.AddRange(new TermFreeReferentsCollector().Collect(comparisonFormula.HeadTerm));
			result.AddRange(new TermFreeReferentsCollector().Collect(comparisonFormula.ModifierTerm));
			return result;
		}

		public override Set<Referent> Visit(AggregationFormula aggregateFormula)
		{
			var result = new Set<Referent>();
			// Removals come before adding the result referent, so the result stays free even if it
			// is also bound. Example: source free {a, b, c}, bound {a}, aggregated b, result r
			// gives {c, r}.
			result.AddRange(Visit(aggregateFormula.Source));
			result.RemoveRange(aggregateFormula.BoundReferents);
			result.Remove(aggregateFormula.Referent);
			result.Add(aggregateFormula.AggregateReferent);
			return result;
        }

		public override Set<Referent> Visit(ConstraintFormula constraintFormula)
		{
			// A constraint only removes what it binds and introduces no referent.
			var result = Visit(constraintFormula.Source);
			result.RemoveRange(constraintFormula.BoundReferents);
			return result;
		}

		public override Set<Referent> Visit(ProjectionFormula projectionFormula)
		{
			var result = Visit(projectionFormula.Source);
			result.RemoveRange(projectionFormula.BoundReferents);
			// The projected referent is added after the removal, so it stays free even if it is
			// listed as bound.
			result.Add(projectionFormula.Referent);
			return result;
		}

		public override Set<Referent> Visit(JoinFormula joinFormula)
		{
			var result = Visit(joinFormula.Left);
			result.AddRange(Visit(joinFormula.Right));
			return result;
		}

		public override Set<Referent> Visit(OrFormula orFormula)
		{
			var result = Visit(orFormula.Left);
			result.AddRange(Visit(orFormula.Right));
			return result;
		}
		
		public override Set<Referent> Visit(LeftJoinFormula leftJoinFormula)
		{
			// Both sides are unioned the same way as an inner join.
			var result = Visit(leftJoinFormula.Left);
			result.AddRange(Visit(leftJoinFormula.Right));
			return result;
		}
	}
}

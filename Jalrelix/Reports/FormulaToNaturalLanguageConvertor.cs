/*
 * Turns a filter formula into an English phrase such as "whose price is > 10 and whose colour is
 * red or blue". Only comparisons, joins, ors and the true formula are supported; every other
 * formula kind throws ApplicationException. Convert first merges OR chains of equality tests on
 * the same head term into one comparison with several modifiers, then dispatches through the
 * visitor. Head terms are rendered by a TermToNaturalLanguageConvertor built over the same column
 * definitions, while modifier terms use their own ToString.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Jalrelix.Logic;
using Jalrelix.Utility;

namespace Jalrelix.Reports
{
	public class FormulaToNaturalLanguageConvertor: FormulaVisitor<string>
	{
		public FormulaToNaturalLanguageConvertor(IEnumerable<ColumnDef> columnDefs)
		{
			m_termConvertor = new TermToNaturalLanguageConvertor(columnDefs);
		}

		/// <summary>
		/// Consolidation lives here rather than in Visit, and the join and or visits call Convert
		/// on their children, so nested ors are merged as well.
		/// </summary>
		public string Convert(Formula formula)
		{
			Formula popAdjustedFormula = formula;
			if(formula is OrFormula)
			{
				popAdjustedFormula = Consolidate(formula as OrFormula);
			}

			return Visit(popAdjustedFormula);
		}

		public override string Visit(AggregationFormula aggregateFormula)
		{
			throw new ApplicationException("Conversion to natural lanuage is not supported for aggregate formulas.");
		}

		public override string Visit(BinaryPredicate binaryPredicate)
		{
			throw new ApplicationException("Conversion to natural lanuage is not supported for binary predicate formulas.");
		}

		public override string Visit(ComparisonFormula comparisonFormula)
		{
			// Several modifiers, as produced by Consolidate, are joined with " or "; head "colour"
			// with modifiers red and blue under EqualTo yields "whose colour is red or blue".
			string head = m_termConvertor.Convert(comparisonFormula.HeadTerm);
			string modifier = "";
			bool sawModifier = false;
			foreach(Term modifierTerm in comparisonFormula.ModifierTerms)
			{
				if(sawModifier)
				{
					modifier += " or ";
				}
				modifier += modifierTerm.ToString();
				sawModifier = true;
			}

			switch(comparisonFormula.Opeartor)
			{
				case ComparisonOperatorEnum.EqualTo:
				case ComparisonOperatorEnum.NumericEQ:
					return "whose " + head + " is " + modifier;
				case ComparisonOperatorEnum.LessThan:
					return "whose " + head + " is < " + modifier;
				case ComparisonOperatorEnum.LessThanOrEqualTo:
					return "whose " + head + " is <= " + modifier;
				case ComparisonOperatorEnum.MoreThan:
					return "whose " + head + " is > " + modifier;
				case ComparisonOperatorEnum.MoreThanOrEqualTo:
					return "whose " + head + " is >= " + modifier;
				// Any operator other than the five listed throws ArgumentException.
				default:
					throw new ArgumentException("Cannot translate operator " + comparisonFormula.Opeartor + " to natural language.");
			}
		}

		public override string Visit(ConstraintFormula constraintFormula)
		{
			throw new ApplicationException("Conversion to natural lanuage is not supported for constraint formulas.");
		}

		public override string Visit(JoinFormula joinFormula)
		{
			string left = Convert(joinFormula.Left);
			string right = Convert(joinFormula.Right);
			return left + " and " + right;
		}


		public override string Visit(LeftJoinFormula leftJoinFormula)
		{
			throw new ApplicationException("Conversion to natural lanuage is not supported for left join formulas.");
		}

		public override string Visit(OrFormula orFormula)
		{
			string left = Convert(orFormula.Left);
			string right = Convert(orFormula.Right);
			return left + " or " + right;
		}
		
		/// <summary>
		/// Works bottom-up, consolidating nested ors on each side first, so (a = 1 or a = 2) or a =
		/// 3 collapses to one comparison on a with modifiers 1, 2 and 3.
		/// </summary>
		public Formula Consolidate(OrFormula orFormula)
		{
			Formula left = orFormula.Left;
			Formula right = orFormula.Right;
			if(left is OrFormula)
			{
				left = Consolidate(left as OrFormula);
			}
			if(right is OrFormula)
			{
				right = Consolidate(right as OrFormula);
			}

			ComparisonFormula leftComparison = left as ComparisonFormula;
			ComparisonFormula rightComparison = right as ComparisonFormula;
			// A merge needs both sides to be comparisons with the same operator and head terms
			// whose CompareTo returns 0. Only EqualTo and NumericEQ are merged; any other operator
			// falls through to a rebuilt OrFormula.
			if(leftComparison != null
			   && rightComparison != null
			   && leftComparison.HeadTerm.CompareTo(rightComparison.HeadTerm) == 0
			   && leftComparison.Opeartor.Equals(rightComparison.Opeartor))
			{
				if(rightComparison.Opeartor.Equals(ComparisonOperatorEnum.EqualTo)
				   || rightComparison.Opeartor.Equals(ComparisonOperatorEnum.NumericEQ))
				{
					ComparisonFormula result = new ComparisonFormula(leftComparison.Opeartor, leftComparison.HeadTerm, leftComparison.ModifierTerm);
					// AddIfNotPresent keeps each modifier only once, so (a = 1) or (a = 1) ends up
					// with a single modifier 1.
					foreach(Term term in leftComparison.ModifierTerms)
					{
						CollectionMethods.AddIfNotPresent(result.ModifierTerms, term);
					}
					foreach(Term term in rightComparison.ModifierTerms)
					{
						CollectionMethods.AddIfNotPresent(result.ModifierTerms, term);
					}

					return result;
				}
			}

			// A new OrFormula is returned even when nothing merged, and it carries the already
			// consolidated children.
			return new OrFormula(left, right);
		}
		

		public override string Visit(ProjectionFormula projectionFormula)
		{
			throw new ApplicationException("Conversion to natural lanuage is not supported for projection formulas.");
		}

		public override string Visit(TrueFormula trueFormula)
		{
			return "true";
		}


		public override string Visit(UnaryPredicateFormula unaryPredicateFormula)
		{
			throw new ApplicationException("Conversion to natural lanuage is not supported for unary predicate formulas.");
		}

		private TermToNaturalLanguageConvertor m_termConvertor;
	}
}

/*
 * Turns a logic formula into a boolean expression tree that a row filter can evaluate. Convert
 * hands the formula to the base visitor, which dispatches on the node kind. Comparisons map their
 * operator and convert both terms. Join and or nodes recurse into both sides and combine the
 * results. Nested formulas therefore become nested Operator nodes of the same shape.
 */
using System;
using Jalrelix.Logic;
using Jalrelix.RelationalAlgebra;



namespace Jalrelix.DatabaseConversion {

	using AggregationFormula = Jalrelix.Logic.AggregationFormula;
	using BinaryPredicate = Jalrelix.Logic.BinaryPredicate;
	using ComparisonFormula = Jalrelix.Logic.ComparisonFormula;
	using ConstraintFormula = Jalrelix.Logic.ConstraintFormula;
	using Formula = Jalrelix.Logic.Formula;
	using JoinFormula = Jalrelix.Logic.JoinFormula;
	using LeftJoinFormula = Jalrelix.Logic.LeftJoinFormula;
	using OrFormula = Jalrelix.Logic.OrFormula;
	using ProjectionFormula = Jalrelix.Logic.ProjectionFormula;
	using TrueFormula = Jalrelix.Logic.TrueFormula;
	using UnaryPredicateFormula = Jalrelix.Logic.UnaryPredicateFormula;

	
	
	/// <summary>
	/// Converts a formula into a boolean filter expression. Only comparisons, joins, ors and true
	/// are supported, and any other node throws.
	/// </summary>
	public class FormulaToExpressionConvertor : FormulaVisitor<Expression> {
		
		/// <summary>
		/// The convertor holds no fields, so one instance can convert any number of formulas.
		/// </summary>
		public FormulaToExpressionConvertor() {
		}

		/// <summary>
		/// An unsupported node anywhere in the tree throws, even when it is nested deep inside a
		/// join or an or.
		/// </summary>
		public Expression Convert(Formula formula) {
			return this.Visit(formula);
			}

		public override Expression Visit(AggregationFormula aggregateFormula) {
			throw new ApplicationException("The method or operation is not implemented.");
			}

		public override Expression Visit(BinaryPredicate binaryPredicate) {
			throw new ApplicationException("The method or operation is not implemented.");
			}

		public override Expression Visit(ComparisonFormula comparisonFormula) {
			OperatorEnum op;
			// Each comparison operator maps to the operator of the same meaning. For example,
			// LessThanOrEqualTo becomes OperatorEnum.LessThanOrEqualTo, and any value not listed
			// throws.
			switch(comparisonFormula.Opeartor) {
				case ComparisonOperatorEnum.MoreThan:
					op = OperatorEnum.MoreThan;
					break;
				case ComparisonOperatorEnum.MoreThanOrEqualTo:
					op = OperatorEnum.MoreThanOrEqualTo;
					break;
				case ComparisonOperatorEnum.EqualTo:
				// Matching is converted to the same equality operator as Equal.
				case ComparisonOperatorEnum.Matching:
					op = OperatorEnum.EqualTo;
					break;
				case ComparisonOperatorEnum.LessThan:
					op = OperatorEnum.LessThan;
					break;
				case ComparisonOperatorEnum.LessThanOrEqualTo:
					op = OperatorEnum.LessThanOrEqualTo;
					break;
				case ComparisonOperatorEnum.NotEqualTo:
					op = OperatorEnum.NotEqualTo;
					break;
				default:
					throw new ApplicationException("Unknown op.");
				}
			
			// The head term becomes the left operand and the modifier term the right one. A
			// comparison "head < modifier" therefore keeps its direction.
			TermToExpressionConverter converter = new TermToExpressionConverter();
			return new Operator(op, converter.Convert(comparisonFormula.HeadTerm), converter.Convert(comparisonFormula.ModifierTerm));
			}

		public override Expression Visit(ConstraintFormula constraintFormula) {
			throw new ApplicationException("The method or operation is not implemented.");
			}

		public override Expression Visit(JoinFormula joinFormula) {
			// A join of two conditions holds only when both hold, so it becomes a conjunction.
			return new Operator(OperatorEnum.And, Visit(joinFormula.Left), Visit(joinFormula.Right));
			}

		public override Expression Visit(LeftJoinFormula leftJoinFormula) {
			throw new ApplicationException("The method or operation is not implemented.");
			}

		public override Expression Visit(OrFormula orFormula) {
			// Each or becomes one binary Or with no flattening. A chain of three alternatives
			// therefore yields two nested Or operators.
			return new Operator(OperatorEnum.Or, Visit(orFormula.Left), Visit(orFormula.Right));
			}

		public override Expression Visit(ProjectionFormula projectionFormula) {
			throw new ApplicationException("The method or operation is not implemented.");
			}

		public override Expression Visit(TrueFormula trueFormula) {
			// A true formula becomes the constant true. An empty constraint then filters nothing
			// out.
			return new Constant(true);
			}

		public override Expression Visit(UnaryPredicateFormula unaryPredicateFormula) {
			throw new ApplicationException("The method or operation is not implemented.");
			}
		}
	}

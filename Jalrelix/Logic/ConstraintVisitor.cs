/*
 * Base for visitors that accept only comparison, join and or formulas as constraints: seven of the
 * ten FormulaVisitor cases are overridden to throw ApplicationException, while ComparisonFormula,
 * JoinFormula and OrFormula stay abstract and must be implemented by each subclass.
 */
using System;

namespace Jalrelix.Logic
{
	public abstract class ConstraintVisitor<T> : FormulaVisitor<T>
	{
		public override T Visit(AggregationFormula aggregateFormula)
		{
			// All rejecting cases share one message, so a failure does not say which formula type
			// was met.
			throw new System.ApplicationException("Can't process formula as a constraint.");
		}
	
		public override T Visit(BinaryPredicate binaryPredicate)
		{
			throw new System.ApplicationException("Can't process formula as a constraint.");
		}
	
		public override T Visit(ConstraintFormula constraintFormula)
		{
			throw new System.ApplicationException("Can't process formula as a constraint.");
		}
	
		public override T Visit(LeftJoinFormula leftJoinFormula)
		{
			throw new System.ApplicationException("Can't process formula as a constraint.");
		}
	
		public override T Visit(ProjectionFormula projectionFormula)
		{
			throw new System.ApplicationException("Can't process formula as a constraint.");
		}
	
		public override T Visit(TrueFormula trueFormula)
		{
			throw new System.ApplicationException("Can't process formula as a constraint.");
		}
	
		public override T Visit(UnaryPredicateFormula unaryPredicateFormula)
		{
			throw new System.ApplicationException("Can't process formula as a constraint.");
		}
	}
}

/*
 * Static helpers that combine formulas while collapsing trivial operands, so callers can pass null
 * for an absent part and get back the other part instead of a node holding null.
 */
using System.Collections.Generic;

namespace Jalrelix.Logic
{
	public class FormulaBuilder
	{
		public static Formula CreateJoin(Formula formula1, Formula formula2)
		{
			// Null and the shared TrueFormula instance both act as the identity of a join, so
			// CreateJoin(true, f) returns f.
			if (formula1 == null ||
				formula1.Equals(TrueFormula.GetInstance()))
			{
				return formula2;
			}
			if (formula2 == null ||
				formula2.Equals(TrueFormula.GetInstance()))
			{
				return formula1;
			}
			return new JoinFormula(formula1, formula2);
		}
		
		public static Formula CreateLeftJoin(Formula formula1, Formula formula2)
		{
			if (formula1 == null ||
				formula2 == null)
			{
				if (formula1 == null &&
					formula2 == null)
				{
					return TrueFormula.GetInstance();
				}
				// LeftJoinFormula rejects null children, so a missing left side becomes the true
				// formula and a missing right side returns formula1 alone.
				if (formula1 == null)
				{
					//  Replace with (true left join formula2).
					return new LeftJoinFormula(TrueFormula.GetInstance(), formula2);
				}
				return formula1;
			}
			return new LeftJoinFormula(formula1, formula2);
		}
		
		public static Formula CreateOr(Formula formula1, Formula formula2)
		{
			if (formula1 == null)
			{
				return formula2;
			}
			if (formula2 == null)
			{
				return formula1;
			}
			return new OrFormula(formula1, formula2);
		}
		
		public static Formula CreateConstraintFormula(Formula constraint, 
													  IEnumerable<Referent> boundReferents,
													  Formula source)
		{
			if (constraint == null)
			{
				return source;
			}
			return new ConstraintFormula(constraint, boundReferents, source);
		}
	}
}

using System.Collections.Generic;

using Jalrelix.Utility;

namespace Jalrelix.Logic
{
	/// <summary>
	/// A compare predicate.
	/// </summary>
	public class ComparisonFormula : Formula
	{
		/// <summary>
		/// The parameterless constructor is private, so only code inside this class can build an
		/// empty comparison.
		/// </summary>
		private ComparisonFormula()
		{			
		}
		
		/// <summary>
		/// Formula constructor.
		/// </summary>
		/// <param name="comparisonOperator"></param>
		/// <param name="headTerm"></param>
		/// <param name="modifierTerm"></param>
		public ComparisonFormula(ComparisonOperatorEnum comparisonOperator, 
								 Term headTerm, 
								 Term modifierTerm)
		{
			m_comparisonOperator = comparisonOperator;
			m_headTerm = headTerm;
			m_modifierTerm = modifierTerm;
		}
		
		/// <summary>
		/// The comparison operator.
		/// </summary>
		public ComparisonOperatorEnum Opeartor
		{
			get
			{
				return m_comparisonOperator;
			}
		}

		/// <summary>
		/// The head term.
		/// </summary>
		public Term HeadTerm
		{
			get
			{
				return m_headTerm;
			}
		}
		
		/// <summary>
		/// The modifier term.
		/// </summary>
		public Term ModifierTerm
		{
			get
			{
				return m_modifierTerm;
			}
		}
		
		/// <summary>
		/// The modifier terms.
		/// </summary>
		public List<Term> ModifierTerms
		{
			get
			{
				// Built lazily on first use, holding only ModifierTerm; later changes to the list
				// do not touch m_modifierTerm.
				if (m_modifierTerms == null)
				{
					//  Not initialized until now.
					m_modifierTerms = new List<Term>();
					m_modifierTerms.Add(m_modifierTerm);
				}
				return m_modifierTerms;
			}
		}
		
		/// <summary>
		/// The visit method.
		/// </summary>
		/// <param name="formulaVisitor"></param>
		/// <returns></returns>
		public override T Visit<T>(FormulaVisitor<T> formulaVisitor)
		{
			return formulaVisitor.Visit(this);
		}
		
		/// <summary>
		/// ILISPSerializable method.
		/// </summary>
		/// <param name="exprs"></param>
		public override void WriteMembers(List<LISPExpression> exprs)
		{
			// Only the operator is written after the type name; the terms are not serialized.
			base.WriteMembers(exprs);
			LISPSerializer.WriteEnum(exprs, m_comparisonOperator);
		}
		
		/// <summary>
		/// ILISPSerializable method.
		/// </summary>
		/// <param name="exprEnumerator"></param>
		public override void ReadMembers(IEnumerator<LISPExpression> exprEnumerator)
		{
			// Falls back to EqualTo when no operator can be read. The terms are left as they are.
			m_comparisonOperator = LISPSerializer.ReadEnum<ComparisonOperatorEnum>(exprEnumerator, ComparisonOperatorEnum.EqualTo);
		}
		
		/// <summary>
		/// ToString method.
		/// </summary>
		/// <returns>String description.</returns>
		public override string ToString()
		{
			// Prints as (operator head modifier).
			return "(" + m_comparisonOperator.ToString() + " " + m_headTerm + " " + m_modifierTerm + ")";
		}
		
		/// <summary>
		/// The comparison operator.
		/// </summary>
		private ComparisonOperatorEnum m_comparisonOperator;
		
		/// <summary>
		/// The head term.
		/// </summary>
		private Term m_headTerm;

		/// <summary>
		/// The modifier term.
		/// </summary>
		private Term m_modifierTerm;
		
		/// List of the modifier terms.
		/// Not initialized until this property is accessed.
		private List<Term> m_modifierTerms;
	}
}

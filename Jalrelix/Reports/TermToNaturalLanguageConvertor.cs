/*
 * Renders terms as text for FormulaToNaturalLanguageConvertor. Constants become their value's
 * string, and referent-function terms become the lowercased title of the column definition with
 * the same name. Value-function terms throw ApplicationException.
 */
using System;
using System.Collections.Generic;


using Jalrelix.Logic;
using Jalrelix.Utility;

namespace Jalrelix.Reports
{
	public class TermToNaturalLanguageConvertor: TermVisitor<string>
	{
		public TermToNaturalLanguageConvertor(IEnumerable<ColumnDef> columnDefs)
		{
			m_columnDefs.AddRange(columnDefs);
		}

		public string Convert(Term term)
		{
			return Visit(term);
		}

		public override string Visit(ConstantTerm constantTerm)
		{
			return ObjectMethods.SafeToString(constantTerm.Value);
		}

		public override string Visit(ReferentFunctionTerm referentFunctionTerm)
		{
			// Find returns null for an unknown name, so the referenced column must be among the
			// definitions passed to the constructor.
			ColumnDef columnDef = ColumnDef.Find(m_columnDefs, referentFunctionTerm.ReferentFunctionName);
			return columnDef.Title.ToLower();
		}

		public override string Visit(ValueFunctionTerm valueFunctionTerm)
		{
			throw new ApplicationException("Not implemented");
		}

		List<ColumnDef> m_columnDefs = new List<ColumnDef>();
	}

}

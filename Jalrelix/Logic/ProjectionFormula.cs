/*
 * Holds one projection step over a source formula: the projected referent, a term, a unary
 * predicate, a referent function and the referents bound by the step, all set in the constructor
 * and exposed read-only. Visit dispatches to a FormulaVisitor. FreeReferentsCollector removes the
 * bound referents from the source's free set and then adds the projected referent.
 */
using System.Collections.Generic;
using Jalrelix.Utility;

namespace Jalrelix.Logic
{
	public class ProjectionFormula: Formula
	{
		Referent m_referent;
		Term m_term;
		IUnaryPredicate m_unaryPredicate;
		ReferentFunction m_referentFunction;
		/// <summary>
		/// The set is created in the field initializer, so it already exists when the constructor
		/// fills it with AddRange.
		/// </summary>
		Set<Referent> m_boundReferents = new Set<Referent>();
		Formula m_source;
		
		public ProjectionFormula(Referent referent, Term term, IUnaryPredicate unaryPredicate, ReferentFunction referentFunction, IEnumerable<Referent> boundReferents, Formula source)
		{
			m_referent = referent;
			m_term = term;
			m_unaryPredicate = unaryPredicate;
			m_referentFunction = referentFunction;
			m_boundReferents.AddRange(boundReferents);
			m_source = source;
		}

		public Referent Referent { get { return m_referent; } }
		public Term Term { get { return m_term; } }
		public IUnaryPredicate UnaryPredicate { get { return m_unaryPredicate; } }
		public ReferentFunction ReferentFunction { get { return m_referentFunction; } }
		public IEnumerable<Referent> BoundReferents { get { return m_boundReferents; } }
		public Formula Source { get { return m_source; } }
		
		public override T Visit<T>(FormulaVisitor<T> sourceVisitor)
		{
			// Double dispatch: the call picks the visitor's ProjectionFormula overload.
			return sourceVisitor.Visit(this);
		}

		public override string ToString()
		{
			// The source is printed through SafeToString, whereas the referent function's Name is
			// read directly; the text then goes through IndentNewLines.
			return ("projection "
				+ " referent: " + m_referent + " term: " + m_term + " unary predicate: " + m_unaryPredicate + " referent function: " + m_referentFunction.Name
				+ " bound refs: " + m_boundReferents.ToString(",")  + "\n" + m_source.SafeToString()).IndentNewLines();
        }
	}
}

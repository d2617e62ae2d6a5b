using System.Collections.Generic;

using Jalrelix.Utility;

namespace Jalrelix.Logic
{
	/// <summary>
	/// This formula is a constraint with respect to a set of referents.
	/// For these referents, the conjunction of source followed by constraint represents
	/// a join between those two childs followed by an exists.
	/// Once the Exists constraint optimization is performed, this node is morphed into the
	/// natural join of the constraint and source formulas
	/// </summary>
	public class ConstraintFormula : Formula
	{
		/// <summary>
		/// Formula constructor.
		/// </summary>
		/// <param name="constraint"></param>
		/// <param name="boundReferents"></param>
		/// <param name="source"></param>
		public ConstraintFormula(Formula constraint, IEnumerable<Referent> boundReferents, Formula source)
		{
			// A null boundReferents leaves the set empty.
			m_constraint = constraint;
			if (boundReferents != null)
			{
				// The referents go into a set, so duplicates collapse.
				m_boundReferents.AddRange(boundReferents);
			}
			m_source = source;
		}
		
		/// <summary>
		/// The constraint.
		/// </summary>
		public Formula Constraint
		{
			get
			{
				return m_constraint;
			}
		}
		
		/// <summary>
		/// The bound referents.
		/// </summary>
		public IEnumerable<Referent> BoundReferents
		{
			get
			{
				return m_boundReferents;
			}
		}
		
		/// <summary>
		/// The source.
		/// </summary>
		public Formula Source
		{
			get
			{
				return m_source;
			}
		}
		
		/// <summary>
		/// Accept method.
		/// </summary>
		/// <param name="sourceVisitor"></param>
		/// <returns>Data.</returns>
		public override T Visit<T>(FormulaVisitor<T> sourceVisitor)
		{
			return sourceVisitor.Visit(this);
		}
		
		/// <summary>
		/// ToString method.
		/// </summary>
		/// <returns>String description.</returns>
		public override string ToString()
		{
			// The constraint and its bound referents go on the first line, the source on the next,
			// and the whole block is indented.
			return (@"constraint " + m_constraint.ToString() + " bound refs: " + m_boundReferents.ToString(",") + "\n" + m_source.ToString()).IndentNewLines();
		}
		
		/// <summary>
		/// The constraint.
		/// </summary>
		private Formula m_constraint;
		
		/// <summary>
		/// The referents bound in this scope.
		/// </summary>
		private Set<Referent> m_boundReferents =  new Set<Referent>();
		
		/// <summary>
		/// The source formula.
		/// </summary>		
		private Formula m_source;
	}
}

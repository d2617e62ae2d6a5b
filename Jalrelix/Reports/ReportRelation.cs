/*
 * Pairs a head and a modifier referent with their multiplicities and a row set. It only stores the
 * values given to its constructor and returns them through read-only properties.
 */
using Jalrelix.Logic;
using Jalrelix.RelationalAlgebra;

namespace Jalrelix.Reports
{
	public class ReportRelation
	{
		/// <summary>
		/// No argument is checked, so any of them may be null and is returned as given.
		/// </summary>
		public ReportRelation(Referent headReferent, Referent modifierReferent
			, MultiplicityEnum headMultiplicity, MultiplicityEnum modifierMultiplicity
			, RowSet rowSet)
		{
			m_headReferent = headReferent;
			m_modifierReferent = modifierReferent;
			m_headMultiplicity = headMultiplicity;
			m_modifierMultiplicity = modifierMultiplicity;
			m_rowSet = rowSet;
		}

		public Referent HeadReferent
		{
			get
			{
				return m_headReferent;
			}
		}

		public Referent ModifierReferent
		{
			get
			{
				return m_modifierReferent;
			}
		}

		public MultiplicityEnum HeadMultiplicity
		{
			get
			{
				return m_headMultiplicity;
			}
		}

		public MultiplicityEnum ModifierMultiplicity
		{
			get
			{
				return m_modifierMultiplicity;
			}
		}

		public RowSet RowSet
		{
			get
			{
				return m_rowSet;
			}
		}

		private Referent m_headReferent;
		private Referent m_modifierReferent;
		private MultiplicityEnum m_headMultiplicity;
		private MultiplicityEnum m_modifierMultiplicity;
		RowSet m_rowSet;
	}
}

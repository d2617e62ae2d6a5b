/*
 * Keeps a set of referent descriptions in step with referent substitutions. Each OnSubstitution
 * replaces the set with one holding both the original and the substituted descriptions, so the set
 * only grows and ReferentDescs reflects every substitution seen so far.
 */
using System.Collections.Generic;

using Jalrelix.Logic;
using Jalrelix.LogicProcessing;
using Jalrelix.Utility;


namespace Jalrelix.Reports
{
	public class ReferentDescSubstitutionListener: IReferentSubstitutionListener
	{
		public ReferentDescSubstitutionListener(IEnumerable<ReferentDesc> referentDescs)
		{
			m_referentDescs = CollectionMethods.CreateSet(referentDescs);
		}

		public IEnumerable<ReferentDesc> ReferentDescs
		{
			get
			{
				return m_referentDescs;
			}
		}

		#region IReferentSubstitutionListener Members

		public void OnSubstitution(IDictionary<Referent, Referent> oldReferentToNewReferent)
		{
			m_referentDescs = ReferentDesc.AddReplacements(m_referentDescs, oldReferentToNewReferent);
		}
		#endregion

		private Set<ReferentDesc> m_referentDescs;
	}
}

/*
 * Holds how a referent is presented in a report: a display name, column kinds such as HiddenField,
 * and an optional comparative-group referent. Find first looks for an exact referent match and
 * only then for a referent that the given one derives from, so an exact match wins over an
 * ancestor. Replace and AddReplacements carry descriptions across referent substitutions. Hashing
 * and ordering use the base value, referent, name and kinds, but not the comparative group.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Jalrelix.Logic;
using Jalrelix.Utility;

namespace Jalrelix.Reports
{
	public class ReferentDesc: Comparable
	{
		public static ReferentDesc Find(IEnumerable<ReferentDesc> referentDescs, Referent referent)
		{
			foreach(ReferentDesc referentDesc in referentDescs)
			{
				if(referentDesc.Referent.Equals(referent))
				{
					return referentDesc;
				}
			}
			foreach(ReferentDesc referentDesc in referentDescs)
			{
				if(referent.IsDerivedFrom(referentDesc.Referent))
				{
					return referentDesc;
				}
			}

			return null;
		}

		/// <summary>
		/// A null kinds sequence leaves the kind set empty instead of failing.
		/// </summary>
		public ReferentDesc(Referent referent, string niceName, IEnumerable<ColumnKindEnum> columnKinds, Referent comparativeGroup)
		{
			m_referent = referent;
			m_niceName = niceName;
			if(columnKinds != null)
			{
				m_columnKinds.AddRange(columnKinds);
			}
			m_comparativeGroup = comparativeGroup;
		}
		
		/// <summary>
		/// Returns this instance if it is already hidden; otherwise it returns a new description
		/// with HiddenField added and leaves the original unchanged.
		/// </summary>
		public ReferentDesc AsHidden
		{
			get
			{
				if(m_columnKinds.Contains(ColumnKindEnum.HiddenField))
				{
					return this;
				}
				return new ReferentDesc(Referent, NiceName, CollectionMethods.Add(ColumnKinds, ColumnKindEnum.HiddenField), ComparativeGroup);
			}
		}

		/// <summary>
		/// The referent and the comparative group are each swapped only when the map has them as
		/// keys; the name and kinds carry over unchanged.
		/// </summary>
		public ReferentDesc Replace(IDictionary<Referent, Referent> oldReferentToNewReferent)
		{
			return new ReferentDesc(
				oldReferentToNewReferent.ContainsKey(m_referent) ? oldReferentToNewReferent[m_referent] : m_referent
				, m_niceName
				, m_columnKinds
				, oldReferentToNewReferent.ContainsKey(m_comparativeGroup) ? oldReferentToNewReferent[m_comparativeGroup] : m_comparativeGroup
				);
		}

		/// <summary>
		/// Both the substituted and the original description are added, so descriptions for old
		/// referents can still be found after a substitution.
		/// </summary>
		public static Set<ReferentDesc> AddReplacements(IEnumerable<ReferentDesc> referentDescs, IDictionary<Referent, Referent> oldReferentToNewReferent)
		{
			Set<ReferentDesc> result = new Set<ReferentDesc>();
			foreach(ReferentDesc referentDesc in referentDescs)
			{
				result.Add(referentDesc.Replace(oldReferentToNewReferent));
				result.Add(referentDesc);
			}
			return result;
		}

		public Referent Referent
		{
			get
			{
				return m_referent;
			}
		}

		public string NiceName
		{
			get
			{
				return m_niceName;
			}
		}

		public IEnumerable<ColumnKindEnum> ColumnKinds
		{
			get
			{
				return m_columnKinds;
			}
		}

		public Referent ComparativeGroup
		{
			get
			{
				return m_comparativeGroup;
			}
		}
		
		public override int GetHashCode()
		{
			return base.GetHashCode()
				^ m_referent.GetHashCode()
				^ ObjectMethods.SafeHash(m_niceName)
				^ CollectionMethods.GetHashCode(123, m_columnKinds);
		}

		public override int CompareTo(object obj)
		{
			int cmp = base.CompareTo(obj);
			if(cmp != 0)
			{
				return cmp;
			}

			ReferentDesc rhs = obj as ReferentDesc;

			// Ties left by the base comparison are broken by referent, then nice name, then kinds.
			cmp = m_referent.CompareTo(rhs.m_referent);
			if(cmp != 0)
			{
				return cmp;
			}

			cmp = m_niceName.CompareTo(rhs.m_niceName);
			if(cmp != 0)
			{
				return cmp;
			}

			return CollectionMethods.Compare(m_columnKinds, rhs.m_columnKinds);
		}

		public override string ToString()
		{
			return "Ref: " + m_referent + " name: " + m_niceName + " kinds: " + CollectionMethods.ToString(m_columnKinds, " ");
		}
		
		private Referent m_referent;
		private string m_niceName;
		private Set<ColumnKindEnum> m_columnKinds = new Set<ColumnKindEnum>();
		private Referent m_comparativeGroup;
	}
}

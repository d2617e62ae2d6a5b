using System;
using System.Collections.Generic;

using SurfaceForm = System.String;
using WordIndex = System.Int32;
using Derivation = System.String;
using Jalrelix.Utility;

namespace Jalrelix.Logic
{
	/// <summary>
	/// A referent is a 'handle' to a surface derivation.
	/// </summary>
	[Serializable]
	public class Referent : Comparable
	{
		/// <summary>
		/// Sort referents by their word indices.
		/// </summary>
		/// <param name="referents"></param>
		/// <returns></returns>
		public static IEnumerable<Referent> SortReferentsByWordIndex(IEnumerable<Referent> referents)
		{
			// Each referent is paired with its word index so the default sort orders by index
			// first.
			List<ComparablePair<int, Referent>> pairs = new List<ComparablePair<int, Referent>>();
			foreach (Referent referent in referents)
			{
				pairs.Add(new ComparablePair<int, Referent>(referent.WordIndex, referent));
			}
			IEnumerable<ComparablePair<int, Referent>> sortedPairs = pairs.DefaultSort();
			List<Referent> result = new List<Referent>();
			foreach (ComparablePair<int, Referent> sortedPair in sortedPairs)
			{
				result.Add(sortedPair.Second);
			}
			return result;
		}
		
		/// <summary>
		/// Index -1 keeps this placeholder apart from any referent built at index 0 or above.
		/// </summary>
		public static readonly Referent Head = new Referent("HEAD", -1);
		
		public static readonly Referent Modifier = new Referent("MODIFIER", -1);
		
		/// <summary>
		/// Referent constructor.
		/// </summary>
		/// <param name="surfaceForm"></param>
		/// <param name="wordIndex"></param>
		/// <returns></returns>
		public Referent(SurfaceForm surfaceForm, WordIndex wordIndex) : this(surfaceForm, wordIndex, "")
		{	
		}
		
		/// <summary>
		/// Referent constructor.
		/// </summary>
		/// <param name="referent"></param>
		/// <param name="derivation"></param>
		/// <returns></returns>
		public Referent(Referent referent, object derivation) : this(referent.SurfaceForm, referent.WordIndex, referent.Derivation.Equals("") ? derivation.ToString() : referent.Derivation + "_" + derivation)
		{	
		}
		
		/// <summary>
		/// Referent constructor.
		/// </summary>
		/// <param name="surfaceForm"></param>
		/// <param name="wordIndex"></param>
		/// <param name="derivation"></param>
		/// <returns></returns>
		public Referent(SurfaceForm surfaceForm, WordIndex wordIndex, Derivation derivation)
		{
			m_surfaceForm = surfaceForm;
			m_wordIndex = wordIndex;
			m_derivation = derivation;
		}
		
		/// <summary>
		/// The surface form.
		/// </summary>
		public SurfaceForm SurfaceForm
		{
			get
			{
				return m_surfaceForm;
			}
		}
		
		/// <summary>
		/// The word index.
		/// </summary>
		public WordIndex WordIndex
		{
			get
			{
				return m_wordIndex;
			}
		}
		
		/// <summary>
		/// The derivation.
		/// </summary>
		public Derivation Derivation
		{
			get
			{
				return m_derivation;
			}
		}
		
		/// <summary>
		/// Indicates whether this referent is derived from.
		/// </summary>
		/// <param name="referents"></param>
		/// <returns></returns>
		public bool IsDerivedFrom(IEnumerable<Referent> referents)
		{
			foreach (Referent referent in referents)
			{
				if (IsDerivedFrom(referent))
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Indicates whether this referent is derived from.
		/// </summary>
		/// <param name="referent"></param>
		/// <returns></returns>
		public bool IsDerivedFrom(Referent referent)
		{
			// True when the surface form and index match and either the given referent has no
			// derivation or this derivation minus its last "_" part equals it. For example "a_3"
			// derives from "a", but "a_3_5" does not.
			return m_surfaceForm.Equals(referent.m_surfaceForm) && 
				m_wordIndex == referent.m_wordIndex && 
				(referent.m_derivation.Equals("") || 
				 m_derivation.LastIndexOf("_") >= 0 &&
				  m_derivation.Substring(0, m_derivation.LastIndexOf("_")).Equals(referent.m_derivation));
		}
		
		/// <summary>
		/// Get the default count referent function term for this referent.
		/// </summary>
		public ReferentFunctionTerm DefaultCount
		{
			get
			{
				return new ReferentFunctionTerm(this, "Count");
			}
		}
		
		/// <summary>
		/// hashcode method.
		/// </summary>
		/// <returns>hascode</returns>
		public override int GetHashCode()
		{
			// Every field must be non-null, or this throws.
			return m_surfaceForm.GetHashCode() ^
				m_wordIndex.GetHashCode() ^
				m_derivation.GetHashCode();
		}
		
		/// <summary>
		/// Comparable method.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override int CompareTo(object obj)
		{
			// Order is decided by the base comparison first, then word index, then surface form,
			// then derivation.
			int result = base.CompareTo(obj);
			if (result != 0)
			{
				return result;
			}
			Referent right = obj as Referent;
			result = m_wordIndex.CompareTo(right.m_wordIndex);
			if (result != 0)
			{
				return result;
			}
			result = m_surfaceForm.CompareTo(right.m_surfaceForm);
			if (result != 0)
			{
				return result;
			}
			return m_derivation.CompareTo(right.m_derivation);
		}
		
		/// <summary>
		/// ToString method.
		/// </summary>
		/// <returns>String description.</returns>
		public override string ToString()
		{
			return m_surfaceForm + "_wp_" + m_wordIndex + "_dr_" + m_derivation;
		}

		/// <summary>
		/// The surface form.
		/// </summary>
		private SurfaceForm m_surfaceForm;
		
		/// <summary>
		/// The word index.
		/// </summary>
		private WordIndex m_wordIndex;

		/// <summary>
		/// The derivation.
		/// </summary>
		private Derivation m_derivation;
	}
}

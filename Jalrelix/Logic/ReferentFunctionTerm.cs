using System;

using Jalrelix.Utility;

namespace Jalrelix.Logic
{
	/// <summary>
	/// A referent/function term.
	/// </summary>
	[Serializable]
	public class ReferentFunctionTerm : Term
	{
		/// <summary>
		/// Create a referent function term.
		/// </summary>
		/// <param name="referent"></param>
		/// <param name="referentFunctionName"></param>
		public ReferentFunctionTerm(Referent referent, string referentFunctionName)
		{
			m_referent = referent;
			m_referentFunctionName = referentFunctionName;
		}
		
		/// <summary>
		/// The object to pass into the referent method.
		/// </summary>
		public Referent Referent
		{
			get
			{
				return m_referent;
			}
		}
		
		/// <summary>
		/// The name of the referent function.
		/// </summary>
		public string ReferentFunctionName
		{
			get
			{
				return m_referentFunctionName;
			}
		}
		
		/// <summary>
		/// TermVisitor accept method.
		/// </summary>
		/// <param name="termVisitor"></param>
		/// <returns>Value.</returns>
		public override T Visit<T>(TermVisitor<T> termVisitor)
		{
			return termVisitor.Visit(this);
		}
		
		/// <summary>
		/// Get hash code.
		/// </summary>
		/// <returns>Hash code.</returns>
		public override int GetHashCode()
		{
			// XOR of both parts; both must be non-null, or this throws.
			return m_referent.GetHashCode() ^
				m_referentFunctionName.GetHashCode();
		}
		
		/// <summary>
		/// Comparable method.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override int CompareTo(object obj)
		{
			// Order is decided by the base comparison first, then referent, then function name.
			int result = base.CompareTo(obj);
			if (result != 0)
			{
				return result;
			}
			ReferentFunctionTerm x = obj as ReferentFunctionTerm;
			result = m_referent.CompareTo(x.m_referent);
			if (result != 0)
			{
				return result;
			}
			return m_referentFunctionName.CompareTo(x.m_referentFunctionName);
		}
		
		/// <summary>
		/// ToString method.
		/// </summary>
		/// <returns>String description.</returns>
		public override string ToString()
		{
			return m_referent + "/" + m_referentFunctionName;
		}

        /// <summary>
        /// The referent to pass into the referent function.
        /// </summary>
        private Referent m_referent;
        
        /// <summary>
        /// Referent function name
        /// </summary>
        private string m_referentFunctionName;
	}
}

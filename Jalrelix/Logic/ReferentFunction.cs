using System;
using System.Collections.Generic;

namespace Jalrelix.Logic
{
	/// <summary>
	/// Computes the value of a referent.
	/// </summary>
	public class ReferentFunction
	{
		/// <summary>
		/// Create a referent function.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="isCount"></param>
		/// <param name="isId"></param>
		/// <param name="defaultAggregation"></param>
		/// <param name="term"></param>
		public ReferentFunction(string name, bool isCount, bool isId, AggregationEnum defaultAggregation, Term term)
		{
			m_name = name;
			m_isCount = isCount;
			m_isId = isId;
			m_defaultAggregation = defaultAggregation;
			m_term = term;
		}
		
		/// <summary>
		/// The name of this referent function.
		/// </summary>
		public string Name
		{
			get
			{
				return m_name;
			}
		}
			
		/// <summary>
		/// Indicates whether this referent function is a count.
		/// </summary>
		public bool IsCount
		{
			get
			{
				return m_isCount;
			}
		}

		/// <summary>
		/// Indicates whether this referent function is an Id.
		/// </summary>
		public bool IsId
		{
			get
			{
				return m_isId;
			}
		}
			
		/// <summary>
		/// The aggregation operator over this referent function
		/// </summary>
		public AggregationEnum DefaultAggregation
		{
			get
			{
				return m_defaultAggregation;
			}
		}
		
		/// <summary>
		/// The source term.
		/// </summary>
		public Term Term
		{
			get
			{
				return m_term;
			}
		}
		
		/// <summary>
		/// The dummy referent for a term referent.
		/// </summary>
		public static Referent TermReferent
		{
			get
			{
				// A new instance comes back on each call; it holds word index 0 and an empty
				// derivation.
				return new Referent("term referent", 0);
			}
		}
		
		/// <summary>
		/// Find a particular referent function in a collection based upon its name.
		/// </summary>
		/// <param name="referentFunctions"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		public static ReferentFunction Find(IEnumerable<ReferentFunction> referentFunctions, string name)
		{
			// The first match in enumeration order wins; names compare case-sensitively by Equals.
			foreach (ReferentFunction referentFunction in referentFunctions)
			{
				if (referentFunction.Name.Equals(name))
				{
					return referentFunction;
				}
			}
			// Returns null when no function has that name.
			return null;
		}

		/// <summary>
		/// Find a collection of referent functions in a collection based upon their names.
		/// </summary>
		/// <param name="referentFunctions"></param>
		/// <param name="names"></param>
		/// <returns></returns>
		public static IEnumerable<ReferentFunction> Find(IEnumerable<ReferentFunction> referentFunctions, IEnumerable<string> names)
		{
			List<ReferentFunction> result = new List<ReferentFunction>();
			foreach (string name in names)
			{
				// An unknown name adds a null entry, so the result lines up one-to-one with names.
				result.Add(Find(referentFunctions, name));
			}
			return result;
		}
		
		/// <summary>
		/// Convert a list of names to terms.
		/// </summary>
		/// <param name="names"></param>
		/// <returns></returns>
		public static IEnumerable<Term> NamesToTerms(IEnumerable<string> names)
		{
			List<Term> result = new List<Term>();
			foreach (string name in names)
			{
				// Each term is bound to the placeholder TermReferent rather than to a real
				// referent.
				result.Add(new ReferentFunctionTerm(TermReferent, name));
			}
			return result;
		}
		
		/// <summary>
		/// Get the count referent function in this array.
		/// Throw an argument exception if no count exists.
		/// </summary>
		/// <param name="referentFunctions"></param>
		/// <returns></returns>
		public static ReferentFunction GetCount(IEnumerable<ReferentFunction> referentFunctions)
		{
			// Only the first function flagged as a count is returned.
			foreach (ReferentFunction referentFunction in referentFunctions)
			{
				if (referentFunction.IsCount)
				{
					return referentFunction;
				}
			}
			// Throws instead of returning null when the collection holds no count.
			throw new System.ArgumentException("referent functions do not contain a count", "referentFunctions");
		}
		
		/// <summary>
		/// The name of this referent function.
		/// </summary>
		private string m_name;
		
		/// <summary>
		/// Indicates whether this referent function is the count.
		/// </summary>
		private bool m_isCount;

		/// <summary>
		/// Indicates whether this referent function is the id.
		/// </summary>
		private bool m_isId;

		/// <summary>
		/// The aggregation function for the referent function
		/// </summary>
		private AggregationEnum m_defaultAggregation;
		
		/// <summary>
		/// The source term.
		/// </summary>
		private Term m_term;
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using Jalrelix.Utility;
using Jalrelix.MDXAlgebra;
using Jalrelix.Logic;

namespace Jalrelix.DatabaseMappings
{
	/// <summary>
	/// The mapping of a ReferentFunction to an MDXMemberDef in an MDX result.
	/// </summary>
	public class ReferentFunctionMDXMapping
	{	
        private ReferentFunction m_referentFunction;
        private MDXMemberDef m_memberDef;

		/// <summary>
		/// Create a new instance of ReferentFunctionMDXMapping.
		/// </summary>
		/// <param name="referentFunction"></param>
		/// <param name="memberDef"></param>
		public ReferentFunctionMDXMapping(ReferentFunction referentFunction, MDXMemberDef memberDef)
		{
			m_referentFunction = referentFunction;
			m_memberDef = memberDef;
		}
		
		/// <summary>
		/// Get the ReferentFunction that is mapped to the member.
		/// </summary>
		public ReferentFunction ReferentFunction
		{
			get
			{
				return m_referentFunction;
			}
		}

        /// <summary>
		/// Get the MDXMemberDef for this.
		/// </summary>
		public MDXMemberDef MemberDef
		{
			get
			{
				return m_memberDef;
			}
		}

		/// <summary>
		/// Get a string representation of the mapping.
		/// </summary>
		/// <returns></returns>
		public override String ToString()
		{
			// Throws if either field is null, since the constructor stores its arguments without
			// checking them.
			return "mapping from: "+m_referentFunction.ToString()+" to: "+m_memberDef.Expression;
		}

        /// <summary>
        /// Extract the MDXExpressions from an incoming list.
        /// </summary>
        /// <param name="mappings"></param>
        /// <returns></returns>
        public static IEnumerable<MDXExpression> MDXExpressions(IEnumerable<ReferentFunctionMDXMapping> mappings)
        {
            List<MDXExpression> ret = new List<MDXExpression>();

            foreach (ReferentFunctionMDXMapping rfMapping in mappings)
            {
                // The result keeps the order of the incoming mappings, so position i matches
                // mapping i.
                ret.Add(rfMapping.MemberDef.Expression);
            }

            return ret;
        }

		/// <summary>
		/// Find a ReferentFunctionMDXMapping from an IEnumerable by ReferentFunction.
		/// </summary>
		/// <param name="referentFunctionMDXMappings"></param>
		/// <param name="referentFunction"></param>
		public static ReferentFunctionMDXMapping Find(IEnumerable<ReferentFunctionMDXMapping> referentFunctionMDXMappings, ReferentFunction referentFunction)
		{
			foreach (ReferentFunctionMDXMapping referentFunctionMDXMapping in referentFunctionMDXMappings)
			{
				// Returns the first match in enumeration order, so later duplicates for the same
				// ReferentFunction are never reached. Throws if an element's ReferentFunction is
				// null.
				if(referentFunctionMDXMapping.ReferentFunction.Equals(referentFunction))
				{
					return referentFunctionMDXMapping;
				}
			}
			// Callers get null for "not found" and must check for it, unlike
			// UnaryPredicateMDXMapping.Map, which throws.
			return null;
		}
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using Jalrelix.Utility;
using Jalrelix.MDXAlgebra;
using Jalrelix.RelationalAlgebra;
using Jalrelix.Logic;

namespace Jalrelix.DatabaseMappings
{
	/// <summary>
	/// The mapping of a ReferentFunction to a relational algebra Expression.
	/// </summary>
	public class ReferentFunctionRelAlgMapping
	{	
        private ReferentFunction m_referentFunction;
        private Expression m_expression;

		/// <summary>
		/// Create a new instance of ReferentFunctionRelAlgMapping.
		/// </summary>
		/// <param name="referentFunction"></param>
		/// <param name="expression"></param>
		public ReferentFunctionRelAlgMapping(ReferentFunction referentFunction, Expression expression)
		{
			m_referentFunction = referentFunction;
			m_expression = expression;
		}
		
		/// <summary>
		/// Get the ReferentFunction that is mapped to the expression.
		/// </summary>
		public ReferentFunction ReferentFunction
		{
			get
			{
				return m_referentFunction;
			}
		}

        /// <summary>
		/// Get the Expression for this.
		/// </summary>
		public Expression Expression
		{
			get
			{
				return m_expression;
			}
		}

		/// <summary>
		/// Get a string representation of the mapping.
		/// </summary>
		/// <returns></returns>
		public override String ToString()
		{
			// m_expression is concatenated directly, so a null expression adds nothing to the
			// text. A null referent function throws.
			return "mapping from: "+m_referentFunction.ToString()+" to: "+m_expression;
		}

        /// <summary>
        /// Extract the Expressions from an incoming list.
        /// </summary>
        /// <param name="mappings"></param>
        /// <returns></returns>
        public static IEnumerable<Expression> Expressions(IEnumerable<ReferentFunctionRelAlgMapping> mappings)
        {
            List<Expression> ret = new List<Expression>();

            foreach (ReferentFunctionRelAlgMapping rfMapping in mappings)
            {
                // The result keeps the order of the input, so position i matches mapping i.
                ret.Add(rfMapping.Expression);
            }

            return ret;
        }

		/// <summary>
		/// Find a ReferentFunctionRelAlgMapping from an IEnumerable by ReferentFunction.
		/// </summary>
		/// <param name="referentFunctionRelAlgMappings"></param>
		/// <param name="referentFunction"></param>
		public static ReferentFunctionRelAlgMapping Find(IEnumerable<ReferentFunctionRelAlgMapping> referentFunctionRelAlgMappings, ReferentFunction referentFunction)
		{
			foreach (ReferentFunctionRelAlgMapping referentFunctionRelAlgMapping in referentFunctionRelAlgMappings)
			{
				// Returns the first match; later duplicates are never reached. Callers must handle
				// null when nothing matches.
				if(referentFunctionRelAlgMapping.ReferentFunction.Equals(referentFunction))
				{
					return referentFunctionRelAlgMapping;
				}
			}
			return null;
		}
	}
}

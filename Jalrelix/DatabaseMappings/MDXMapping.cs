/*
 * Pairs a cube name with the unary-predicate MDX mappings for that cube, and hands each lookup to
 * UnaryPredicateMDXMapping.Get over the stored list.
 */
using System.Collections.Generic;

using Jalrelix.Logic;
using Jalrelix.RelationalAlgebra;
using Jalrelix.MDXAlgebra;
using Jalrelix.Utility;

namespace Jalrelix.DatabaseMappings
{
    public class MDXMapping
    {
        private readonly string m_cubeName;
        readonly List<UnaryPredicateMDXMapping> m_unaryPredicateMDXMappings = new List<UnaryPredicateMDXMapping>();

        /// <summary>
        /// Copies the mappings into an internal list, so the caller's sequence is not retained.
        /// </summary>
        public MDXMapping(string cubeName, IEnumerable<UnaryPredicateMDXMapping> unaryPredicateMDXMappings)
        {
            m_cubeName = cubeName;
            m_unaryPredicateMDXMappings.AddRange(unaryPredicateMDXMappings);
        }

        public string CubeName
        {
            get
            {
                return m_cubeName;
            }
        }

        public UnaryPredicateMDXMapping GetUnaryPredicateMapping(IUnaryPredicate unaryPredicate)
        {
            return UnaryPredicateMDXMapping.Get(m_unaryPredicateMDXMappings, unaryPredicate);
        }
    }
}

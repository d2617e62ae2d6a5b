/*
 * Groups the relational-algebra mappings of unary and binary predicates and answers lookups by
 * predicate, delegating each search to the static helpers of the mapping classes.
 */
using System.Collections.Generic;

using Jalrelix.Logic;

namespace Jalrelix.DatabaseMappings
{
    public class RelAlgMapping
    {
        readonly List<UnaryPredicateRelAlgMapping> m_unaryPredicateRelAlgMappings = new List<UnaryPredicateRelAlgMapping>();
        readonly List<BinaryPredicateRelAlgMapping> m_binaryPredicateRelAlgMappings = new List<BinaryPredicateRelAlgMapping>();

        public RelAlgMapping(IEnumerable<UnaryPredicateRelAlgMapping> unaryPredicateRelAlgMappings, IEnumerable<BinaryPredicateRelAlgMapping> binaryPredicateRelAlgMappings)
        {
            m_unaryPredicateRelAlgMappings.AddRange(unaryPredicateRelAlgMappings);
            m_binaryPredicateRelAlgMappings.AddRange(binaryPredicateRelAlgMappings);
        }

        /// <summary>
        /// Throws ApplicationException when no mapping matches; FindUnaryPredicateMapping is the
        /// variant for when absence is expected.
        /// </summary>
        public UnaryPredicateRelAlgMapping GetUnaryPredicateMapping(IUnaryPredicate unaryPredicate)
        {
            return UnaryPredicateRelAlgMapping.Get(m_unaryPredicateRelAlgMappings, unaryPredicate);
        }

        /// <summary>
        /// Returns null instead of throwing when the predicate has no mapping.
        /// </summary>
        public UnaryPredicateRelAlgMapping FindUnaryPredicateMapping(IUnaryPredicate unaryPredicate)
        {
            return UnaryPredicateRelAlgMapping.Find(m_unaryPredicateRelAlgMappings, unaryPredicate);
        }

        /// <summary>
        /// There is no Find variant for binary predicates, so a missing mapping here always throws
        /// ApplicationException.
        /// </summary>
        public BinaryPredicateRelAlgMapping GetBinaryPredicateMapping(IBinaryPredicate binaryPredicate)
        {
            return BinaryPredicateRelAlgMapping.Get(m_binaryPredicateRelAlgMappings, binaryPredicate);
        }
    }
}

/*
 * Ties a binary predicate to a relational-algebra row set and to two lists of referent-function
 * mappings, one for the head side and one for the modifier side. The row set is built from the
 * identifying expressions of a head and a modifier unary mapping, so both unary mappings must
 * exist first. AddNew builds an instance into a shared list, Get later finds it by predicate, and
 * MapHead and MapModifier turn a referent function into its expression.
 */
using System;
using System.Collections.Generic;

using Jalrelix.Logic;
using Jalrelix.RelationalAlgebra;
using Jalrelix.Utility;

namespace Jalrelix.DatabaseMappings
{
    public class BinaryPredicateRelAlgMapping
    {
        private readonly IBinaryPredicate m_binaryPredicate;
        private readonly RowSet m_rowSet;

        /// <summary>
        /// Builds the mapping, appends it to the caller's list in place and returns the same
        /// instance.
        /// </summary>
        public static BinaryPredicateRelAlgMapping AddNew(
            List<BinaryPredicateRelAlgMapping> mappings,
            PrefixedRowSets namedRowSets,
            JoinSet joinSet,
            IBinaryPredicate binaryPredicate,
            UnaryPredicateRelAlgMapping headMapping,
            UnaryPredicateRelAlgMapping modifierMapping)
        {
            BinaryPredicateRelAlgMapping result = new BinaryPredicateRelAlgMapping(
                namedRowSets,
                joinSet,
                binaryPredicate,
                headMapping,
                modifierMapping);

            mappings.Add(result);
            return result;
        }

        /// <summary>
        /// Uses only the identifying mappings (IdMappings) of each unary mapping, not all their
        /// referent-function mappings, both for the row set and for later MapHead and MapModifier
        /// lookups.
        /// </summary>
        public BinaryPredicateRelAlgMapping(
            PrefixedRowSets namedRowSets,
            JoinSet joinSet,
            IBinaryPredicate binaryPredicate,
            UnaryPredicateRelAlgMapping headMapping,
            UnaryPredicateRelAlgMapping modifierMapping) :
            this(
            binaryPredicate,
            ComputeRowSet(
                namedRowSets,
                joinSet,
                headMapping.IdMappings,
                modifierMapping.IdMappings),
            headMapping.IdMappings,
            modifierMapping.IdMappings
            )
        { }

        /// <summary>
        /// Static because it is called from a constructor initializer, where no instance members
        /// are available yet. The head and modifier identifying expressions are merged with
        /// CollectionMethods.Union and passed to RowSetBuilder with the join set.
        /// </summary>
        static RowSet ComputeRowSet(
            PrefixedRowSets namedRowSets, JoinSet joinSet, IEnumerable<ReferentFunctionRelAlgMapping> headIdMappings, IEnumerable<ReferentFunctionRelAlgMapping> modifierIdMappings)
        {
            IEnumerable<Expression> headExpressions = ReferentFunctionRelAlgMapping.Expressions(headIdMappings);
            IEnumerable<Expression> modifierExpressions = ReferentFunctionRelAlgMapping.Expressions(modifierIdMappings);

            return RowSetBuilder.RowSetFromExpressions(namedRowSets, joinSet, CollectionMethods.Union(headExpressions, modifierExpressions));
        }

        /// <summary>
        /// Field initializers run before any constructor body, so these lists already exist when
        /// the constructor below calls AddRange, even though they are declared after the chained
        /// constructor.
        /// </summary>
        readonly List<ReferentFunctionRelAlgMapping> m_headIdMappings = new List<ReferentFunctionRelAlgMapping>();
        readonly List<ReferentFunctionRelAlgMapping> m_modifierIdMappings = new List<ReferentFunctionRelAlgMapping>();

        /// <summary>
        /// Copies both sequences into internal lists, so the caller's collections are not retained.
        /// </summary>
        public BinaryPredicateRelAlgMapping(IBinaryPredicate binaryPredicate, RowSet rowSet, IEnumerable<ReferentFunctionRelAlgMapping> headIdMappings, IEnumerable<ReferentFunctionRelAlgMapping> modifierIdMappings)
        {
            m_binaryPredicate = binaryPredicate;
            m_rowSet = rowSet;
            m_headIdMappings.AddRange(headIdMappings);
            m_modifierIdMappings.AddRange(modifierIdMappings);
        }

        public IBinaryPredicate BinaryPredicate
        {
            get
            {
                return m_binaryPredicate;
            }
        }

        public RowSet RowSet
        {
            get
            {
                return m_rowSet;
            }
        }

        public IEnumerable<ReferentFunctionRelAlgMapping> HeadIdMappings
        {
            get
            {
                return m_headIdMappings;
            }
        }

        public IEnumerable<ReferentFunctionRelAlgMapping> ModifierIdMappings
        {
            get
            {
                return m_modifierIdMappings;
            }
        }

        /// <summary>
        /// Linear search of the head list only; the first equal referent function wins, and a
        /// function not among the head's identifying mappings throws ApplicationException instead
        /// of returning null.
        /// </summary>
        public Expression MapHead(ReferentFunction referentFunction)
        {
            foreach (ReferentFunctionRelAlgMapping mapping in m_headIdMappings)
            {
                if (mapping.ReferentFunction.Equals(referentFunction))
                {
                    return mapping.Expression;
                }
            }

            throw new System.ApplicationException("Cannot map column: " + referentFunction.Name);
        }

        /// <summary>
        /// Same search as MapHead over the modifier list; a function present only on the head side
        /// still throws here.
        /// </summary>
        public Expression MapModifier(ReferentFunction referentFunction)
        {
            foreach (ReferentFunctionRelAlgMapping mapping in m_modifierIdMappings)
            {
                if (mapping.ReferentFunction.Equals(referentFunction))
                {
                    return mapping.Expression;
                }
            }

            throw new System.ApplicationException("Cannot map column: " + referentFunction.Name);
        }

        public override string ToString()
        {
            return "mapping from :" + m_binaryPredicate + " to: " + m_rowSet;
        }

        /// <summary>
        /// Returns the first mapping whose predicate is equal, so an earlier duplicate shadows a
        /// later one; an empty list or no match throws ApplicationException.
        /// </summary>
        public static BinaryPredicateRelAlgMapping Get(IEnumerable<BinaryPredicateRelAlgMapping> mappings, IBinaryPredicate binaryPredicate)
        {
            foreach (BinaryPredicateRelAlgMapping mapping in mappings)
            {
                if (mapping.BinaryPredicate.Equals(binaryPredicate))
                {
                    return mapping;
                }
            }

            throw new System.ApplicationException("Could not find a database mapping for binary predicate '" + binaryPredicate + "'.");
        }
    }
}

/*
 * Maps a unary predicate onto a relational-algebra row set, recording for each referent function
 * the expression that yields it and which referent functions identify a row. Callers typically use
 * AddNew with pairs built by Column, Expression or OneCount; the pairs become a dictionary, the
 * row set is built from the filter and the dictionary's expressions, and ComputeExpressions checks
 * the names and turns them into per-function mappings. Map resolves a single referent function,
 * IdMappings yields the identifying ones used by BinaryPredicateRelAlgMapping, and Get or Find
 * locate a mapping in a list by predicate.
 */
using System.Collections.Generic;
using Jalrelix.Logic;
using Jalrelix.RelationalAlgebra;
using Jalrelix.Utility;

namespace Jalrelix.DatabaseMappings
{
    public class UnaryPredicateRelAlgMapping
    {
        private readonly IUnaryPredicate m_unaryPredicate;
        private readonly RowSet m_rowSet;
        
        /// <summary>
        /// The params array lets callers list the column pairs inline; the new mapping is appended
        /// to the given list in place and also returned.
        /// </summary>
        public static UnaryPredicateRelAlgMapping AddNew(
            List<UnaryPredicateRelAlgMapping> mappings,
            PrefixedRowSets namedRowSets,
            JoinSet joinSet,
            IUnaryPredicate unaryPredicate,
            Expression filter,
            string idNamesString,
            params Pair<string, Expression>[] expressions)
        {
            UnaryPredicateRelAlgMapping result = new UnaryPredicateRelAlgMapping(
                namedRowSets,
                joinSet,
                unaryPredicate,
                filter,
                idNamesString,
                expressions);

            mappings.Add(result);
            return result;
        }

        public UnaryPredicateRelAlgMapping(
            PrefixedRowSets namedRowSets,
            JoinSet joinSet,
            IUnaryPredicate unaryPredicate,
            Expression filter,
            string idNamesString,
            IEnumerable<Pair<string, Expression>> expressions) :
            this(
            namedRowSets,
            joinSet,
            unaryPredicate,
            filter,
            idNamesString,
            DictionaryMethods.FromPairs(expressions))
        { }

        /// <summary>
        /// C# evaluates these arguments left to right, so the row set is built from the expressions
        /// before ComputeExpressions validates their names. idNamesString is split with
        /// StringMethods.SplitNames and each name is resolved against the predicate's referent
        /// functions to give the identifying functions.
        /// </summary>
        public UnaryPredicateRelAlgMapping(
            PrefixedRowSets namedRowSets, 
            JoinSet joinSet, 
            IUnaryPredicate unaryPredicate, 
            Expression filter,
            string idNamesString, 
            IDictionary<string, Expression> expressions) :
            this(
                 unaryPredicate,
                 RowSetBuilder.RowSetFromExpressions(namedRowSets, joinSet, filter, expressions.Values),
                 ReferentFunction.Find(unaryPredicate.ReferentFunctions, StringMethods.SplitNames(idNamesString)),
                 ComputeExpressions(unaryPredicate, expressions))
        { }

        /// <summary>
        /// Two passes: first every dictionary key must name a referent function of the predicate,
        /// else ArgumentException; then each referent function is matched to its expression in the
        /// predicate's order. A function without an expression is skipped if it has a Term and
        /// rejected if not. Example: functions Id, Name and Count, where only Count has a Term,
        /// with keys Id and Name give two mappings and Count gets none; adding a key Foo, or
        /// dropping Name, throws.
        /// </summary>
        static IEnumerable<ReferentFunctionRelAlgMapping> ComputeExpressions(IUnaryPredicate unaryPredicate, IDictionary<string, Expression> expressions)
        {
            List<ReferentFunctionRelAlgMapping> result = new List<ReferentFunctionRelAlgMapping>();

            foreach (string name in expressions.Keys)
            {
                ReferentFunction function = ReferentFunction.Find(unaryPredicate.ReferentFunctions, (string)name);
                if (function == null)
                {
                    throw new System.ArgumentException("Unknown column '" + name + "' specified for unary predicate '" + unaryPredicate + "'.", "expressions");
                }
            }

            foreach (var function in unaryPredicate.ReferentFunctions)
            {
                Expression expression;
                // When the name is absent TryGetValue leaves expression null, which the two checks
                // below rely on.
                expressions.TryGetValue(function.Name, out expression);

                if (expression == null && function.Term == null)
                {
                    throw new System.ArgumentException("Unknown mapping for referent function '" + function.Name + "'.", "expressions");
                }

                // A function skipped here gets no mapping, so Map later throws for it.
                if (expression != null)
                {
                    result.Add(new ReferentFunctionRelAlgMapping(function, expression));
                }
            }

            return result;
        }

        /// <summary>
        /// Field initializers run before any constructor body, so these lists exist by the time the
        /// constructor below fills them.
        /// </summary>
        readonly List<ReferentFunction> m_idReferentFunctions = new List<ReferentFunction>();
        readonly List<ReferentFunctionRelAlgMapping> m_referentFunctionRelAlgMappings = new List<ReferentFunctionRelAlgMapping>();

        /// <summary>
        /// Copies both sequences into internal lists, so the caller's collections are not retained.
        /// </summary>
        public UnaryPredicateRelAlgMapping(IUnaryPredicate unaryPredicate, RowSet rowSet, IEnumerable<ReferentFunction> idReferentFunctions, IEnumerable<ReferentFunctionRelAlgMapping> referentFunctionRelAlgMappings)
        {
            m_unaryPredicate = unaryPredicate;
            m_rowSet = rowSet;
            m_idReferentFunctions.AddRange(idReferentFunctions);
            m_referentFunctionRelAlgMappings.AddRange(referentFunctionRelAlgMappings);
        }

        public IUnaryPredicate UnaryPredicate
        {
            get
            {
                return m_unaryPredicate;
            }
        }

        public RowSet RowSet
        {
            get
            {
                return m_rowSet;
            }
        }

        public IEnumerable<ReferentFunctionRelAlgMapping> ReferentFunctionRelAlgMappings
        {
            get
            {
                return m_referentFunctionRelAlgMappings;
            }
        }

        /// <summary>
        /// Linear search where the first equal referent function wins; a function with no mapping,
        /// such as one left out because it had a Term, throws ApplicationException.
        /// </summary>
        public Expression Map(ReferentFunction referentFunction)
        {
            foreach (ReferentFunctionRelAlgMapping mapping in m_referentFunctionRelAlgMappings)
            {
                if (mapping.ReferentFunction.Equals(referentFunction))
                {
                    return mapping.Expression;
                }
            }

            throw new System.ApplicationException("Cannot map column: " + referentFunction.Name);
        }

        /// <summary>
        /// Builds a new list on every read, in the order of the identifying functions, each
        /// resolved with ReferentFunctionRelAlgMapping.Find over all mappings of this predicate.
        /// </summary>
        public IEnumerable<ReferentFunctionRelAlgMapping> IdMappings
        {
            get
            {
                List<ReferentFunctionRelAlgMapping> result = new List<ReferentFunctionRelAlgMapping>();
                foreach (ReferentFunction referentFunction in m_idReferentFunctions)
                {
                    ReferentFunctionRelAlgMapping idRelAlgMapping = ReferentFunctionRelAlgMapping.Find(m_referentFunctionRelAlgMappings, referentFunction);

                    result.Add(idRelAlgMapping);
                }

                return result;
            }
        }

        public override string ToString()
        {
            return "mapping from :" + m_unaryPredicate + " to: " + m_rowSet;
        }


        /// <summary>
        /// Returns the first mapping with an equal predicate, so an earlier duplicate shadows a
        /// later one; no match throws ApplicationException, while Find below returns null instead.
        /// </summary>
        public static UnaryPredicateRelAlgMapping Get(IEnumerable<UnaryPredicateRelAlgMapping> mappings, IUnaryPredicate unaryPredicate)
        {
            foreach (UnaryPredicateRelAlgMapping mapping in mappings)
            {
                if (mapping.UnaryPredicate.Equals(unaryPredicate))
                {
                    return mapping;
                }
            }

            throw new System.ApplicationException("Could not find a database mapping for unary predicate '" + unaryPredicate + "'.");
        }

        public static UnaryPredicateRelAlgMapping Find(IEnumerable<UnaryPredicateRelAlgMapping> mappings, IUnaryPredicate unaryPredicate)
        {
            foreach (UnaryPredicateRelAlgMapping mapping in mappings)
            {
                if (mapping.UnaryPredicate.Equals(unaryPredicate))
                {
                    return mapping;
                }
            }

            return null;
        }

        /// <summary>
        /// Pairs a referent-function name with a plain column reference for the params list of
        /// AddNew.
        /// </summary>
        public static Pair<string, Expression> Column(string referentFunctionName, string columnName)
        {
            return new Pair<string, Expression>(referentFunctionName, new Column(columnName));
        }

        /// <summary>
        /// The argument is not used: the pair is always keyed "Count" and maps to the constant 1,
        /// so ComputeExpressions accepts it only if the predicate has a referent function named
        /// Count.
        /// </summary>
        public static Pair<string, Expression> OneCount(string _referentFunctionName)
        {
            return Expression("Count", new Constant(1));
        }

        /// <summary>
        /// Wraps any expression, such as a constant or computed value, under a referent-function
        /// name.
        /// </summary>
        public static Pair<string, Expression> Expression(string referentFunctionName, Expression expression)
        {
            return new Pair<string, Expression>(referentFunctionName, expression);
        }
    }
}

/*
 * Rewrites a formula tree by replacing each referent that appears as a key in an old-to-new map
 * with its mapped referent; referents not in the map stay as they are. The constructor builds the
 * map, hands it to an optional listener, then builds a term mapper over that same dictionary, so
 * terms inside comparisons and projections follow the same substitutions as plain referents.
 * Formula kinds that carry referents are rebuilt here with mapped referents; kinds not overridden
 * fall to FormulaMapper's own Visit. Map(Formula) is the entry point.
 */
using System.Collections.Generic;
using Jalrelix.Logic;
using Jalrelix.Utility;

namespace Jalrelix.LogicProcessing
{
    // FormulaMapper that given a formula and a referent substitution map generate a formula where all old referents that have been
    // replaced by corresponding new referents in that map.
    public class ReferentSubstitutor
        : FormulaMapper
    {
        /// <summary>
        /// Shared with m_termMapper, so referent and term substitution always use the same entries.
        /// </summary>
        private readonly Dictionary<Referent, Referent> m_oldReferentToNewReferent;

        // term substitution mapper
        private TermReferentSubstitutor m_termMapper;

        // constructor
        public ReferentSubstitutor( Referent oldReferent, Referent newReferent, IReferentSubstitutionListener listener )
            : this( DictionaryMethods.CreateDictionary( oldReferent, newReferent ), listener )
        {
        }

        // constructor
        public ReferentSubstitutor( IDictionary<Referent, Referent> oldReferentToNewReferent, IReferentSubstitutionListener listener )
        {
            // copy map
            m_oldReferentToNewReferent = DictionaryMethods.CreateDictionary(oldReferentToNewReferent);

            // notify listener
            if (listener != null)
            {
                // The listener sees the exact dictionary this instance maps with, before any
                // formula is visited; a null listener is skipped.
                listener.OnSubstitution(m_oldReferentToNewReferent);
            }

            // create a term-mapper from this mapper
            m_termMapper = new TermReferentSubstitutor(m_oldReferentToNewReferent);
        }

        // visit a formula
        public Formula Map( Formula formula )
        {
            return Visit( formula );
        }

        // map a given referent
        private Referent Map( Referent referent )
        {
            // Example: with map {a → a1}, referent a yields a1 and referent b yields b unchanged.
            Referent newReferent;
            // When the key is absent, TryGetValue sets newReferent to null, so the null test below
            // serves as the lookup test; a key mapped to null also falls back to the original.
            m_oldReferentToNewReferent.TryGetValue( referent, out newReferent );
            // if we have a value, return that otherwise return referent as is.
            if (newReferent != null)
            {
                return newReferent;
            }
            else
            {
                return referent;
            }
        }

        // map a given referents
        private IEnumerable<Referent> Map( IEnumerable<Referent> referents )
        {
            // Built eagerly, so the result keeps input order and count, duplicates included.
            List<Referent> newReferents = new List<Referent>();

            foreach (Referent referent in referents)
            {
                newReferents.Add(Map(referent));
            }

            return newReferents;
        }

        // remap aggregation formula
        public override Formula Visit( AggregationFormula aggregateFormula )
        {
            // The source subtree is substituted first; the operator, exists flag and both ranks
            // are copied unchanged while every referent field goes through Map.
            Formula source = Visit( aggregateFormula.Source );
            return new AggregationFormula(
                aggregateFormula.Operator,
                aggregateFormula.Exists,
                Map( aggregateFormula.AggregateReferent ),
                Map( aggregateFormula.Referent ),
                Map( aggregateFormula.BoundReferents ),
                aggregateFormula.MinRank,
                aggregateFormula.MaxRank,
                source );
        }

        // remap binary formual
        public override Formula Visit( BinaryPredicate binaryPredicate )
        {
            return new BinaryPredicate(
                binaryPredicate.DbRelation,
                Map( binaryPredicate.HeadReferent ),
                Map( binaryPredicate.ModifierReferent ) );
        }

        // remap comparison operator
        public override Formula Visit( ComparisonFormula comparisonFormula )
        {
            // Head and modifier are terms, not referents, so they go through the term mapper; the
            // operator is kept as is.
            return new ComparisonFormula(
                comparisonFormula.Opeartor,
                m_termMapper.Map( comparisonFormula.HeadTerm ),
                m_termMapper.Map( comparisonFormula.ModifierTerm ) );
        }

        // remap unary formula
        public override Formula Visit( UnaryPredicateFormula unaryPredicateFormula )
        {
            return new UnaryPredicateFormula(
                unaryPredicateFormula.Predicate,
                Map( unaryPredicateFormula.Referent ) );
        }

        // remap constraint formula
        public override Formula Visit( ConstraintFormula constraintFormula )
        {
            // Constraint, bound referents and source all use this one map, so a renamed bound
            // referent changes consistently in both subformulas.
            return new ConstraintFormula(
                Visit( constraintFormula.Constraint ),
                Map( constraintFormula.BoundReferents ),
                Visit( constraintFormula.Source ) );
        }

        // remap projection formula
        public override Formula Visit( ProjectionFormula projectionFormula )
        {
            Referent referent = Map( projectionFormula.Referent );
            // The projected term is mapped with the same substitutions as the projected referent,
            // keeping the two consistent.
            Term term = m_termMapper.Map( projectionFormula.Term );
            return new ProjectionFormula(
                            referent,
                            term,
                            projectionFormula.UnaryPredicate,
                            projectionFormula.ReferentFunction,
                            Map( projectionFormula.BoundReferents ),
                            Visit( projectionFormula.Source ) );
        }
    };
}

using Jalrelix.Logic;
using Jalrelix.Utility;
using System.Collections.Generic;

namespace Jalrelix.LogicProcessing
{
    // represent an interface for listeners to substitution events
    public interface IReferentSubstitutionListener
    {
        // record a substitution
        void OnSubstitution(IDictionary<Referent, Referent> oldReferentToNewReferent);
    }

    // A formula mapper that given a formula such as exists(a,ref(a,X) & rain(a) & exists(b, ref(b, Y) ^ rain(b))
    // generates an equivalent formula where all referents are unique, e.g. in the above formula one of the 'as'
    // or 'bs' would be replaced by another unique variable, for example:
    // exists(a,ref(a,X) & rain(a) & exists(b, ref(b, Y) ^ rain(b))
    // mapped to
    // exists(a,ref(a,X) & rain(a) & exists(b, ref(b, Y) ^ rain(b1))
    // note that the same referent can't appear as a bound referent in two different scopes.
    public class ReferentUniqifier
        : FormulaMapper
    {
        // suffix for all uniquified referents
        string m_suffix;

        // listener for referential substitution events.
        IReferentSubstitutionListener m_listener;

        // constructor
        public ReferentUniqifier( IReferentSubstitutionListener listener )
            : this( "", listener )
        {
        }

        // constructor
        public ReferentUniqifier( string suffix, IReferentSubstitutionListener listener )
        {
            // An empty suffix is what the single-argument constructor passes; each nested scope
            // appends one letter to it, so the suffix encodes the path from the root.
            m_suffix = suffix;
            m_listener = listener;
        }

        // remap formula to uniquity
        public Formula Uniqify( Formula formula )
        {
            return Visit( formula );
        }

        // remap aggregate formula to uniquity
        public override Formula Visit( AggregationFormula aggregateFormula )
        {
            // map source formula
            Formula source = Visit( aggregateFormula.Source );

            // create mapped
            Formula mapped = new AggregationFormula(
                aggregateFormula.Operator,
                aggregateFormula.Exists,
                aggregateFormula.AggregateReferent,
                aggregateFormula.Referent,
                aggregateFormula.BoundReferents,
                aggregateFormula.MinRank,
                aggregateFormula.MaxRank,
                source);

            // now make sure the bound reference are uniquified.
            return UniqifyBoundReferents( mapped, aggregateFormula.BoundReferents.Add( aggregateFormula.Referent ) );
        }

        // remap constraint formula to uniquity
        public override Formula Visit( ConstraintFormula constraintFormula )
        {
            // map constraint
            ReferentUniqifier constraintMapper = new ReferentUniqifier( m_suffix + "c", m_listener );
            // The constraint and the source get separate mappers with suffixes "c" and "s", so a
            // referent bound in both branches receives two different new names.
            Formula constraint = constraintMapper.Visit( constraintFormula.Constraint );

            // map source
            ReferentUniqifier sourceMapper = new ReferentUniqifier( m_suffix + "s", m_listener );
            // The source mapper extends the same suffix as the constraint mapper with "s" instead
            // of "c", which keeps the names produced by the two branches apart.
            Formula source = sourceMapper.Visit( constraintFormula.Source );

            // create mapped
            Formula mapped = new ConstraintFormula( constraint, constraintFormula.BoundReferents, source );

            // now make sure the bound reference are uniquified.
            return UniqifyBoundReferents( mapped, constraintFormula.BoundReferents );
        }

        // remap join formula to uniquity
        public override Formula Visit( JoinFormula joinFormula )
        {
            // map left
            ReferentUniqifier leftMapper = new ReferentUniqifier( m_suffix + "l", m_listener );
            // Left and right children get suffixes differing in their last letter, so the same
            // bound referent in both operands of a join maps to two distinct referents.
            Formula left = leftMapper.Visit( joinFormula.Left );

            // map right
            ReferentUniqifier rightMapper = new ReferentUniqifier( m_suffix + "r", m_listener );
            // The right mapper shares the listener, so renamings from both operands are reported
            // to the same place.
            Formula right = rightMapper.Visit( joinFormula.Right );

            // create mapped
            return new JoinFormula( left, right );
        }

        // remap left join formula to uniquity
        public override Formula Visit( LeftJoinFormula leftJoinFormula )
        {
            // map left
            ReferentUniqifier leftMapper = new ReferentUniqifier( m_suffix + "l", m_listener );
            // The same "l"/"r" split as plain joins is used, so a referent bound on both sides of
            // a left join is renamed differently on each side.
            Formula left = leftMapper.Visit( leftJoinFormula.Left );

            // map source
            ReferentUniqifier rightMapper = new ReferentUniqifier( m_suffix + "r", m_listener );
            Formula right = rightMapper.Visit( leftJoinFormula.Right );

            // create mapped
            return new LeftJoinFormula( left, right );
        }

        // remap join formula to uniquity
        public override Formula Visit( OrFormula orFormula )
        {
            // map left
            ReferentUniqifier leftMapper = new ReferentUniqifier( m_suffix + "l", m_listener );
            // Both branches of the disjunction are renamed independently, with the same "l"/"r"
            // suffix rule as joins.
            Formula left = leftMapper.Visit( orFormula.Left );

            // map right
            ReferentUniqifier rightMapper = new ReferentUniqifier( m_suffix + "r", m_listener );
            Formula right = rightMapper.Visit( orFormula.Right );

            // create mapped
            return new OrFormula( left, right );
        }

        // remap projection formula to uniquity
        public override Formula Visit( ProjectionFormula projectionFormula )
        {
            // map source formula
            Formula source = Visit( projectionFormula.Source );

            // create mapped
            Formula mapped = new ProjectionFormula(
                projectionFormula.Referent,
                projectionFormula.Term,
                projectionFormula.UnaryPredicate,
                projectionFormula.ReferentFunction,
                projectionFormula.BoundReferents,
                source);

            // now make sure the bound reference are uniquified.
            return UniqifyBoundReferents( mapped, projectionFormula.BoundReferents );
        }

        // aply substitution to formula to make sure that bound referents have uniquified names
        private Formula UniqifyBoundReferents( Formula formula, IEnumerable<Referent> boundReferents )
        {
            // The node is rebuilt with the mapped source before renaming, so the substitution
            // below also reaches referents inside the already uniquified source.
            Formula mapped = formula;

            // generate substitution from old referent to new referent
            Dictionary<Referent, Referent> substitution = Substitution( boundReferents );

            // apply substitution to mapped formula
            mapped = (new ReferentSubstitutor( substitution, m_listener )).Map( mapped );

            return mapped;
        }

        // create substitution from old referents to new referents
        private Dictionary<Referent, Referent> Substitution( IEnumerable<Referent> boundReferents )
        {
            // accumulate new referents
            Dictionary<Referent, Referent> substitution = new Dictionary<Referent,Referent>(  );

            // create uniquified versions of bound referents
            foreach (Referent boundReferent in boundReferents)
            {
                // Every referent in one scope gets the same suffix; for example, with suffix "lr",
                // a and b become two referents built from a and b with "lr". Uniqueness therefore
                // depends on the suffix differing per scope.
                Referent uniquified = new Referent( boundReferent, m_suffix );
                // The indexer overwrites, so a referent listed twice, such as an aggregate
                // Referent that also appears in BoundReferents, yields a single entry instead of
                // throwing.
                substitution[boundReferent] = uniquified;
            };

            // If there are no bound referents the map is empty, and the substitutor below still
            // notifies the listener with that empty map.
            return substitution;
        }
    };
}

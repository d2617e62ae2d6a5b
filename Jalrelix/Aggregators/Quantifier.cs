using System;
using System.Linq;
using Jalrelix.Utility;
using Jalrelix.Logic;

namespace Jalrelix.Aggregators {
    /// <summary>
    /// In addtion to a restriction and a scope, a quantifier has a monotonicity (in addtion
    /// to the familiar quantifier properties of symmetry and upwards/downwards-entailingness,
    /// I have another property of monotonicity. A quantifier `has' a monotonicity if it 
    /// only allows one value for one of the restriction or scope. For example, a ``math-based'' 
    /// quantifier -- those that compare one number with respect to another -- will only
    /// have provide one count for the restriction. If the count were different from the
    /// given one, the the count implied by the quantifier would be wrong. So math-based
    /// quantifiers do not permit counts for the restriction, and thus do not allow 
    /// percolation of relative clauses.
    /// </summary>
    [Serializable]
    abstract public class Quantifier : Comparable {
        /// <summary>
        /// Default strength, always overwritten by the constructor; a lower number means a stronger
        /// quantifier.
        /// </summary>
        private int m_strength = 10; // just set arbitrarily; lower number is stronger
        private bool m_applicableToMultiplicityOfMany;
        private bool m_applicableToMultiplicityOfOne;

        /// <summary>
        /// Strength also feeds the hash code and ordering, so two quantifiers of the same subclass
        /// differing only in strength are distinct.
        /// </summary>
        public Quantifier(int strength, bool applicableToMultiplicityOfMany, bool applicableToMultiplicityOfOne) {
            m_strength = strength;
            m_applicableToMultiplicityOfMany = applicableToMultiplicityOfMany;
            m_applicableToMultiplicityOfOne = applicableToMultiplicityOfOne;
        }

        public int Strength {
            get {
                return m_strength;
            }
        }

        public bool ApplicableToMultiplicityOfMany {
            get {
                return m_applicableToMultiplicityOfMany;
            }
        }

        public bool ApplicableToMultiplicityOfOne {
            get {
                return m_applicableToMultiplicityOfOne;
            }
        }

        abstract public bool CanPercolateRelativeClause {
            get;
        }

        abstract public bool NeedsSeparateRestriction {
            get;
        }

        /// <summary>
        /// Builds the formula that must hold between the restriction count and the scope count for
        /// this quantifier.
        /// </summary>
        abstract public Formula Condition(Term restrictionCount, Term scopeCount);

        /// <summary>
        /// Subclasses XOR their own fields or a fixed constant into this, so equal strength alone
        /// does not make hashes equal.
        /// </summary>
        public override int GetHashCode() {
            return m_strength; // it could be different from any of the specific types, if 
            // the strength differs, which is unlikely, but possible
        }

        /// <summary>
        /// Comparable's own comparison runs first; the cast below assumes that a zero result there
        /// means obj is also a Quantifier.
        /// </summary>
        public override int CompareTo(object obj) {
            int difference = base.CompareTo(obj);
            if (difference != 0) {
                return difference;
            }

            Quantifier quant = obj as Quantifier;
            return m_strength.CompareTo(quant.m_strength);
        }

        public override string ToString() {
            return "Quant";
        }
    }
}

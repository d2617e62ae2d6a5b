using System;

using Jalrelix.Logic;
using Jalrelix.Utility;

namespace Jalrelix.Aggregators {
    /// <summary>
    /// A quantifier that limits the size of the set, but nothing else.
    /// All quantifiers ought to be finite-bounded, but this one sort of 
    /// doesn't need to be.
    /// </summary>
    [Serializable]
    public class LimitingQuantifier : Quantifier {


        public LimitingQuantifier(int strength) 
            : base(strength, true, true) 
        {}

        public LimitingQuantifier(int strength, bool applicableToMultiplicityOfMany, bool applicableToMultiplicityOfOne)
            : base(strength, applicableToMultiplicityOfMany, applicableToMultiplicityOfOne) 
        {}

        override public bool CanPercolateRelativeClause {
            get {
                return false;
            }
        }

        override public bool NeedsSeparateRestriction {
            get {
                return false;
            }
        }

        /// <summary>
        /// Same non-negative scope test as GroupingQuantifier; the two types differ in percolating
        /// relative clauses and in their hash constant.
        /// </summary>
        override public Formula Condition(Term restrictionCount, Term scopeCount) {
            return new ComparisonFormula(ComparisonOperatorEnum.LessThanOrEqualTo,
                new ConstantTerm(0), scopeCount);
        }

        /// <summary>
        /// A fixed constant keeps the hash apart from GroupingQuantifier at the same strength.
        /// </summary>
        public override int GetHashCode() {
            return base.GetHashCode() ^ 912348230;
        }

        public override int CompareTo(Object obj) {
            return base.CompareTo(obj);
        }

        public override string ToString() {
            return "LimitQuant";
        }
    }
}

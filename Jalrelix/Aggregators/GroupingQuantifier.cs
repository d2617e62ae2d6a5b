/*
 * Quantifier that accepts any group. Its condition asks only that the scope count be at least
 * zero, and it lets relative clauses percolate with no separate restriction.
 */
using System;

using Jalrelix.Logic;
using Jalrelix.Utility;

namespace Jalrelix.Aggregators {
    [Serializable]
    public class GroupingQuantifier : Quantifier {
        public GroupingQuantifier(int strength) 
            : base(strength, true, true)
        {}

        public GroupingQuantifier(int strength, bool applicableToMultiplicityOfMany, bool applicableToMultiplicityOfOne)
            : base(strength, applicableToMultiplicityOfMany, applicableToMultiplicityOfOne)
        {}

        override public bool CanPercolateRelativeClause {
            get {
                return true;
            }
        }

        override public bool NeedsSeparateRestriction {
            get {
                return false;
            }
        }

        /// <summary>
        /// The restriction count is ignored, so scope counts of 0 and 3 both pass 0 &lt;= count.
        /// </summary>
        override public Formula Condition(Term restrictionCount, Term scopeCount) {
            return new ComparisonFormula(ComparisonOperatorEnum.LessThanOrEqualTo, new ConstantTerm(0), scopeCount);
        }

        public override int GetHashCode() {
            // The constant sets this hash apart from other quantifiers of the same strength, since
            // the base hash is the strength alone.
            return base.GetHashCode() ^ 12341092;
        }

        public override int CompareTo(object obj) {
            return base.CompareTo(obj);
        }

        public override string ToString() {
            return "GroupQuant";
        }
    }
}

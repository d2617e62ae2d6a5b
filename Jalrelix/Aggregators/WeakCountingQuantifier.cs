using System;
using System.Linq;

using Jalrelix.Logic;
using Jalrelix.Utility;

namespace Jalrelix.Aggregators {
    /// <summary>
    /// This is a quantifier like 'at least N', where the 'N' is derived from a parameter elsewhere.
    /// </summary>
    [Serializable]
    public class WeakCountingQuantifier : Quantifier {
        /// <summary>
        /// The minimum count for the quantifer, e.g. 5 for 'at least 5'.
        /// </summary>
        private double m_minCount;

        /// <summary>
        /// The maximum count for the quantifier, e.g. 12 for '6 to 12'.
        /// </summary> 
        private double m_maxCount;

        public WeakCountingQuantifier(double minCount, double maxCount, bool applicableToMultiplicityOfMany, bool applicableToMultiplicityOfOne)
            : this(minCount, maxCount, 100, applicableToMultiplicityOfMany, applicableToMultiplicityOfOne) 
        {
        }  

        public WeakCountingQuantifier(double minCount, double maxCount, int strength, bool applicableToMultiplicityOfMany, bool applicableToMultiplicityOfOne) 
            : base(strength, applicableToMultiplicityOfMany, applicableToMultiplicityOfOne) 
        {
            m_minCount = minCount;
            m_maxCount = maxCount;
        }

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

        override public Formula Condition(Term restrictionCount, Term scopeCount) {
            Formula formula = null;
            // Double.MinValue and Double.MaxValue mean "no lower bound" and "no upper bound". With
            // both unbounded, the method returns null.
            if (m_minCount != Double.MinValue) {
                // The lower bound is inclusive: 'at least 5' gives 5 <= count.
                formula = new ComparisonFormula(ComparisonOperatorEnum.LessThanOrEqualTo,
                    new ConstantTerm(m_minCount), scopeCount);
            }

            if (m_maxCount != Double.MaxValue) {
                // The upper bound is inclusive, and an empty count is read as zero. With min 6 and
                // max 12 this gives 6 <= count and coalesce(count, 0) <= 12; "no" (max 0) gives
                // coalesce(count, 0) <= 0. With no lower bound the first argument to CreateJoin
                // is null.
                formula = FormulaBuilder.CreateJoin(formula,
                    new ComparisonFormula(ComparisonOperatorEnum.LessThanOrEqualTo,
                     new ValueFunctionTerm(ValueFunctionEnum.Coalesce, scopeCount, new ConstantTerm(0)),
                     new ConstantTerm(m_maxCount)));
            }
            return formula;
        }

        public override int GetHashCode() {
            return base.GetHashCode() ^ m_minCount.GetHashCode() ^ m_maxCount.GetHashCode();
        }

        public override int CompareTo(object obj) {
            int difference = base.CompareTo(obj);
            if (difference != 0) {
                return difference;
            }

            WeakCountingQuantifier compQuant = obj as WeakCountingQuantifier;
            difference = m_minCount.CompareTo(compQuant.m_minCount);
            if (difference != 0) {
                return difference;
            }
            return m_maxCount.CompareTo(compQuant.m_maxCount);
        }

        /// <summary>
        /// The unbounded sentinels are left out, so an unbounded quantifier prints just "Count".
        /// </summary>
        public override string ToString() {
            string desc = "Count";
            if (m_minCount != Double.MinValue) {
                desc = desc + " min " + m_minCount;
            }
            if (m_maxCount != Double.MaxValue) {
                desc = desc + " max " + m_maxCount;
            }
            return desc;
        }
    }
}

using System;

using Jalrelix.Logic;
using Jalrelix.Utility;

namespace Jalrelix.Aggregators {
    /// <summary>
    /// These are quantifiers like more and fewer.
    /// </summary>
    [Serializable]
    public class ComparativeQuantifier : Quantifier {
        /// <summary>
        /// The comparison operator, e.g. '>'
        /// </summary>
        private ComparisonOperatorEnum m_operator;

        /// <summary>
        /// Whether or not the quantifier is allowed to accept a null or ``blank'' value,
        /// i.e., the other set is the one with lesser members.
        /// </summary>
        private bool m_allowNull;


        /// <summary>
        /// Defaults the strength to 100.
        /// </summary>
        public ComparativeQuantifier(ComparisonOperatorEnum op, bool allowNull) 
            : this(op, allowNull, 100)
        {
        }  

        public ComparativeQuantifier(ComparisonOperatorEnum op, bool allowNull, int strength) 
            : base(strength, true, false) 
        {
            m_operator = op;
            m_allowNull = allowNull;
        }

        override public bool CanPercolateRelativeClause {
            get {
                return false;
            }
        }

        override public bool NeedsSeparateRestriction {
            get {
                return true;
            }
        }

        /// <summary>
        /// The scope count is compared with the restriction count: "more than 3" gives
        /// scope > 3. The restriction count is clamped at zero so an empty count compares as 0.
        /// The scope is clamped only when nulls are allowed; otherwise an empty scope count stays
        /// as it is and is not treated as zero.
        /// </summary>
        override public Formula Condition(Term restrictionCount, Term scopeCount) {
            Formula formula =
                new ComparisonFormula(m_operator, 
                m_allowNull
                ? new ValueFunctionTerm(ValueFunctionEnum.Coalesce, scopeCount, new ConstantTerm(0)) : scopeCount,
                new ValueFunctionTerm(ValueFunctionEnum.Coalesce, restrictionCount, new ConstantTerm(0)));
            return formula;
        }

        public override int GetHashCode() {
            return base.GetHashCode() ^ m_operator.GetHashCode() ^ m_allowNull.GetHashCode();
        }
        
        public override int CompareTo(object obj) {
            int difference = base.CompareTo(obj);
            if (difference != 0) {
                return difference;
            }

            ComparativeQuantifier compQuant = obj as ComparativeQuantifier;
            difference = m_operator.CompareTo(compQuant.m_operator);
            if (difference != 0) {
                return difference;
            }
            return m_allowNull.CompareTo(compQuant.m_allowNull);
        }

        public override string ToString() {
            return "Comparative quant " + m_operator.ToString() + " nulls: " + m_allowNull.ToString() + " strength: " + Strength;
        }
    }
}

using System;
using System.Collections.Generic;

using Jalrelix.Logic;
using Jalrelix.QuestionSemantics;
using Jalrelix.Utility;

namespace Jalrelix.Reasoning
{
    /// <summary>
    /// Holds for each fact that matches a pattern of four slots: category, value, first referent
    /// and second argument. Each slot has a fixed value and a variable. A null fixed value
    /// accepts anything; otherwise the fact's value in that slot must equal it. A variable of
    /// NoVariable (-1) is not used; otherwise, if the variable is unbound it is bound to the
    /// fact's value in that slot, and if it is bound, that value must equal the fact's.
    /// </summary>
    public class BasicCondition : Condition
    {
        /// <summary>
        /// The variable number meaning "no variable".
        /// </summary>
        public const int NoVariable = -1;

        private CategoryEnum m_category;
        private int m_categoryVar;
        private object m_value;
        private int m_valueVar;
        private Referent m_referent1;
        private int m_referent1Var;
        private Referent m_referent2;
        private int m_referent2Var;

        public BasicCondition(CategoryEnum category, int categoryVar, object value, int valueVar, Referent referent1, int referent1Var, Referent referent2, int referent2Var)
        {
            m_category = category;
            m_categoryVar = categoryVar;
            m_value = value;
            m_valueVar = valueVar;
            m_referent1 = referent1;
            m_referent1Var = referent1Var;
            m_referent2 = referent2;
            m_referent2Var = referent2Var;
        }

        public override IEnumerable<Assignment> Holds(SimpleWorld world, Assignment assignment, Set<Assignment> result)
        {
            foreach (Fact fact in world.Facts)
            {
                Assignment matched = Match(m_category, m_categoryVar, fact.Category, assignment);
                if (matched != null)
                {
                    matched = Match(m_value, m_valueVar, fact.Value, matched);
                }
                if (matched != null)
                {
                    matched = Match(m_referent1, m_referent1Var, fact.Referent1, matched);
                }
                if (matched != null)
                {
                    matched = Match(m_referent2, m_referent2Var, fact.Argument2, matched);
                }
                if (matched != null)
                {
                    result.Add(matched);
                }
            }
            return result;
        }

        /// <summary>
        /// Matches one slot: returns the assignment, extended when the variable gets bound, or
        /// null when the fact's value does not fit the slot.
        /// </summary>
        private static Assignment Match(object fixedValue, int variable, object factValue, Assignment assignment)
        {
            if (fixedValue != null && !fixedValue.SafeEquals(factValue))
            {
                return null;
            }
            if (variable == NoVariable)
            {
                return assignment;
            }
            if (assignment.IsBound(variable))
            {
                return assignment.Value(variable).SafeEquals(factValue) ? assignment : null;
            }
            return assignment.Extend(variable, factValue);
        }

        public override string ToString()
        {
            return "(" + m_category + "/" + m_categoryVar + " " + m_value.SafeToString() + "/" + m_valueVar + " " +
                m_referent1.SafeToString() + "/" + m_referent1Var + " " + m_referent2.SafeToString() + "/" + m_referent2Var + ")";
        }
    }
}

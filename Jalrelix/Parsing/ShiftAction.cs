/*
 * Represents a shift to a target parser state, where equality depends only on the stored state
 * index and an exact runtime type match.
 */
using System;

namespace Jalrelix.Parsing
{
    // Shift action
    [Serializable]
    public class ShiftAction : ParserAction
    {
        private int m_stateIndex;

        // Constructor
        public ShiftAction(int stateIndex)
        {
            m_stateIndex = stateIndex;
        }

        // Index of next state that will be shifted to
        public int StateIndex { get { return m_stateIndex; } }

        // GetHashCode() override
        public override int GetHashCode()
        {
            return base.GetHashCode()
                ^ m_stateIndex.GetHashCode();
        }

        // Equals() override
        public override bool Equals(object obj)
        {
            // An exact type comparison, so a subclass instance never equals a plain ShiftAction
            // even with the same index.
            if ((obj == null) || (GetType() != obj.GetType()))
                return false;
            ShiftAction shift = (ShiftAction) obj;
            return (m_stateIndex == shift.m_stateIndex);
        }

        public override string ToString()
        {
            // For example, state index 7 prints as "Shift 7".
            return "Shift " + m_stateIndex;
        }
    }
}

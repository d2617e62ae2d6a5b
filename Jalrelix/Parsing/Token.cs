using System;
using Jalrelix.Utility;

namespace Jalrelix.Parsing
{
    // A parsing token, which is either a terminal symbol or an inner parse tree
    [Serializable]
    public class Token : TestableForEquality
    {
        /// <summary>
        /// Together with m_value, this decides equality and hashing, so both must stay unchanged
        /// once the token is built.
        /// </summary>
        private ITerminalSymbol m_terminalSymbol; // The token type
        private object m_value; // The token value

        internal Token
        (
            ITerminalSymbol terminalSymbol,
            object value
        )
        {
            m_terminalSymbol = terminalSymbol;
            m_value = value;
        }

        // Accessors
        public ITerminalSymbol TerminalSymbol { get { return m_terminalSymbol; } }
        public object Value { get { return m_value; } }

        // If the object is nonnull and has the same type as this token,
        // then this method returns true iff both tokens have the same
        // symbol type and same value type
        public override bool Equals(object obj)
        {
            // The cast below throws unless base.Equals has already rejected null and objects of
            // other types.
            if (!base.Equals(obj))
                return false;

            Token obj1 = (Token) obj;

            // object.Equals lets two null values compare equal without calling a method on null.
            return m_terminalSymbol.Equals(obj1.m_terminalSymbol)
                && object.Equals(m_value, obj1.Value);
        }

        // Override GetHashCode()
        public override int GetHashCode()
        {
            // A null value counts as 0, matching Equals, where two null values are equal. For
            // example, symbol hash 5 and value hash 3 give 5 ^ 3 = 6.
            return m_terminalSymbol.GetHashCode()
                ^ (m_value == null ? 0 : m_value.GetHashCode());
        }

        // String representation of token
        public override string ToString()
        {
            string rval = m_terminalSymbol.ToString();
            // With a null value only the symbol is shown. Otherwise the value follows after a
            // colon.
            if (m_value != null)
                rval += ":" + m_value.ToString();
            return rval;
        }
    }
}

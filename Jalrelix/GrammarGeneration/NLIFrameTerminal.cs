/*
 * Wraps an NLINonterminal so it can be used as a terminal symbol. Hashing, equality and text all
 * come from the wrapped nonterminal, so two wrappers around the same nonterminal behave as one
 * terminal in hashed collections.
 */
using System;

using Jalrelix.Syntax;
using Jalrelix.Parsing;
using Jalrelix.Utility;

namespace Jalrelix.GrammarGeneration
{
    /// <summary>
    /// Summary description for NLIFrameTerminal.
    /// </summary>
    [Serializable]
    public class NLIFrameTerminal : ITerminalSymbol
    {
        public NLIFrameTerminal(NLINonterminal nliNonterminal)
        {
            m_nliNonterminal = nliNonterminal;
        }

        private NLINonterminal m_nliNonterminal;
        public NLINonterminal NLINonterminal
        {
            get { return m_nliNonterminal; }
        }

        /// <summary>
        /// With a null wrapped nonterminal, this and ToString throw NullReferenceException.
        /// </summary>
        public override int GetHashCode()
        {
            return m_nliNonterminal.GetHashCode();
        }
        /// <summary>
        /// The exact runtime type must match, so an instance of a derived type never equals a plain
        /// NLIFrameTerminal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
                return false;
            NLIFrameTerminal that = (NLIFrameTerminal)obj;
            return ObjectMethods.SafeEquals(this.m_nliNonterminal, that.m_nliNonterminal);
        }

        public override string ToString()
        {
            return m_nliNonterminal.ToString();
        }
    }
}

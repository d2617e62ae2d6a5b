/*
 * Provides a base parser action and a reduce action that records a production and a nonterminal
 * index.
 */
using System;

namespace Jalrelix.Parsing
{
    [Serializable] public class ParserAction
    {
        public ParserAction() { }
        /// <summary>
        /// Every base action hashes to 53; Equals is not overridden here, so two base actions
        /// compare by reference.
        /// </summary>
        public override int GetHashCode() { return 53; }
    }

    [Serializable] public class ReduceAction
        : ParserAction
    {
        public ReduceAction(Production production, int nonterminalIndex)
        {
            m_production = production;
            m_nonterminalIndex = nonterminalIndex;
        }

        public Production Production { get { return m_production; } }
        public int NonterminalIndex { get { return m_nonterminalIndex; } }

        /// <summary>
        /// The nonterminal index is ignored in both the hash and Equals, so reduces by the same
        /// production count as equal whatever their index.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode() ^ m_production.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // The exact type comparison keeps a ReduceAction from equalling an instance of any
            // other action type.
            if (obj == null || GetType() != obj.GetType())
                return false;
            ReduceAction other = (ReduceAction)obj;
            return m_production.Equals(other.m_production);
        }

        public override string ToString()
        {
            return "Reduce " + m_production.ToString();
        }

        private Production m_production;
        private int m_nonterminalIndex;
    }
}

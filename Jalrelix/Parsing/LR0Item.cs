/*
 * Represents an LR(0) item: a production paired with a dot position from 0 to the body length,
 * both ends included. Its accessors give the symbol after the dot and, when that symbol is a
 * nonterminal, the symbols that follow it. Equality and hashing use the production and the dot
 * index, so equal items match as set or dictionary keys.
 */
using System;
using System.Collections.Generic;

using Jalrelix.Utility;

namespace Jalrelix.Parsing
{
    [Serializable] public class LR0Item
    {
        public LR0Item(Production production, int dotIndex)
        {
            if (production == null)
                throw new ArgumentNullException("production");
            // A dot equal to the body length is allowed and marks a complete item; a body of two
            // symbols accepts dot indexes 0, 1 and 2.
            if (dotIndex < 0 || dotIndex > production.BodyGrammarSymbols.Count)
                throw new ArgumentOutOfRangeException("dotIndex");
            m_production = production;
            m_dotIndex = dotIndex;
        }

        public Production Production { get { return m_production; } }
        public int DotIndex { get { return m_dotIndex; } }
        public IGrammarSymbol AfterDotGrammarSymbol
        {
            get
            {
                // Null when the dot is at the end of the body.
                if (m_dotIndex < m_production.BodyGrammarSymbols.Count)
                    return m_production.BodyGrammarSymbols[DotIndex];
                return null;
            }
        }
        public INonterminalSymbol AfterDotNonterminalSymbol
        {
            get
            {
                // Null when the dot is at the end or the next symbol is a terminal.
                if (m_dotIndex < m_production.BodyGrammarSymbols.Count && m_production.BodyGrammarSymbols[m_dotIndex] is INonterminalSymbol)
                    return m_production.BodyGrammarSymbols[DotIndex] as INonterminalSymbol;
                return null;
            }
        }
        /// <summary>
        /// For A -&gt; x . B c d this gives [c, d]; if B is the last symbol it gives an empty list,
        /// and with no nonterminal after the dot it gives null.
        /// </summary>
        public List<IGrammarSymbol> AfterDotAndNonterminalSymbol
        {
            get
            {
                if (AfterDotNonterminalSymbol == null)
                    return null;
                List<IGrammarSymbol> result = new List<IGrammarSymbol>();
                for (int i = m_dotIndex + 1; i < m_production.BodyGrammarSymbols.Count; ++i)
                    result.Add(m_production.BodyGrammarSymbols[i]);
                return result;
            }
        }

        public override int GetHashCode()
        {
            // Uses the same two fields as Equals, so equal items always hash alike.
            return m_production.GetHashCode() ^ m_dotIndex.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // The exact type comparison means an instance of a derived class never equals a plain
            // LR0Item.
            if (obj == null || GetType() != obj.GetType())
                return false;
            LR0Item other = (LR0Item)obj;
            if (m_dotIndex != other.m_dotIndex)
                return false;
            return m_production.Equals(other.m_production);
        }

        public override string ToString()
        {
            return "(" + m_production.ToString() + " " + m_dotIndex + ")";
        }

        private Production m_production;
        private int m_dotIndex;
    }
}

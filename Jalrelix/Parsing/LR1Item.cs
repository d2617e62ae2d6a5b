/*
 * An LR(1) item: a production, the dot's position in its body, and one lookahead terminal. The
 * constructor rejects a null production or lookahead and any dot outside 0 through the body
 * length. The after-dot properties read the body at the dot to tell closure and goto which symbol
 * comes next. Equality and hashing cover all three parts, so items that differ only in lookahead
 * stay distinct.
 */
using System;
using System.Collections.Generic;

namespace Jalrelix.Parsing {

    [Serializable]
    public class LR1Item {
        
        private Production m_production;
        private int m_dotIndex;
        private ITerminalSymbol m_lookaheadTerminalSymbol;

        public LR1Item(Production production, int dotIndex, ITerminalSymbol lookaheadTerminalSymbol) {
            if (production == null) {
                throw new ArgumentNullException("production");
            }
            // A dot equal to the body length is allowed and marks a completed item ready for
            // reduction; for an empty body the only valid dot is 0.
            if (dotIndex < 0 || dotIndex > production.BodyGrammarSymbols.Count) {
                throw new ArgumentOutOfRangeException("dotIndex");
            }
            if (lookaheadTerminalSymbol == null) {
                throw new ArgumentNullException("lookaheadTerminalSymbol");
            }
            m_production = production;
            m_dotIndex = dotIndex;
            m_lookaheadTerminalSymbol = lookaheadTerminalSymbol;
        }

        public Production Production {
            get {
                return m_production;
            }
        }

        public int DotIndex {
            get {
                return m_dotIndex;
            }
        }

        public ITerminalSymbol LookaheadTerminalSymbol {
            get {
                return m_lookaheadTerminalSymbol;
            }
        }

        public IGrammarSymbol AfterDotGrammarSymbol {
            get {
                if (m_dotIndex < m_production.BodyGrammarSymbols.Count) {
                    return m_production.BodyGrammarSymbols[DotIndex];
                }
                return null;
            }
        }

        public INonterminalSymbol AfterDotNonterminalSymbol {
            get {
                // Null both when the dot is at the end and when the next symbol is a terminal.
                if (m_dotIndex < m_production.BodyGrammarSymbols.Count && m_production.BodyGrammarSymbols[m_dotIndex] as INonterminalSymbol != null) {
                    return m_production.BodyGrammarSymbols[DotIndex] as INonterminalSymbol;
                }
                return null;
            }
        }

        /// <summary>
        /// For an item A -&gt; x . B y z with lookahead a, returns the list [y, z]. It is null
        /// unless a nonterminal follows the dot, and a new list is built on each call, so the
        /// caller may append to it, as Closure does with the lookahead.
        /// </summary>
        public List<IGrammarSymbol> AfterDotAndNonterminalSymbol {
            get {
                if (AfterDotNonterminalSymbol == null) {
                    return null;
                }
                List<IGrammarSymbol> list = new List<IGrammarSymbol>();
                for (int i = m_dotIndex + 1; i < m_production.BodyGrammarSymbols.Count; ++i) {
                    list.Add(m_production.BodyGrammarSymbols[i]);
                }
                return list;
            }
        }

        public override int GetHashCode() {
            return m_production.GetHashCode() ^ m_lookaheadTerminalSymbol.GetHashCode() ^ m_dotIndex.GetHashCode();
        }

        public override bool Equals(object obj) {
            if (obj == null || GetType() != obj.GetType()) {
                return false;
            }
            LR1Item lr1Item = (LR1Item)obj;
            if (m_dotIndex != lr1Item.m_dotIndex) {
                return false;
            }
            if (!m_lookaheadTerminalSymbol.Equals(lr1Item.m_lookaheadTerminalSymbol)) {
                return false;
            }
            return m_production.Equals(lr1Item.m_production);
        }

        public override string ToString() {
            return "(" + m_production + " " + m_dotIndex + " " + m_lookaheadTerminalSymbol + ")";
        }
    }
}

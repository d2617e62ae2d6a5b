/*
 * A grammar production: a head nonterminal, a body of grammar symbols appended one at a time, an
 * optional semantics builder, and a head index that parse tree nodes copy. Equality compares the
 * head and then the body element by element, ignoring the semantics builder and head index.
 * Productions that differ only in those two therefore count as the same inside item sets and state
 * lookups.
 */
using System;
using System.Collections.Generic;
using Jalrelix.Utility;

namespace Jalrelix.Parsing {

    [Serializable]
    public class Production {

        private INonterminalSymbol m_headNonterminalSymbol;
        private List<IGrammarSymbol> m_bodyGrammarSymbols;
        private ISemanticsBuilder m_semanticsBuilder;
        private int m_headIndex;

        public int HeadIndex {
            get { return m_headIndex; }
            set { m_headIndex = value; }
        }

        /// <summary>
        /// Leaves the semantics builder null; it can be set later through SemanticsBuilder.
        /// </summary>
        public Production(INonterminalSymbol headNonterminalSymbol, int headIndex)
            : this(headNonterminalSymbol, null, headIndex) { }

        public Production(INonterminalSymbol headNonterminalSymbol, ISemanticsBuilder semanticsBuilder, int headIndex) {
            m_headNonterminalSymbol = headNonterminalSymbol;
            m_bodyGrammarSymbols = new ComparableList<IGrammarSymbol>();
            m_semanticsBuilder = semanticsBuilder;
            m_headIndex = headIndex;
        }

        /// <summary>
        /// Equality depends on the body, so every symbol should be added before the production is
        /// used in items or tables.
        /// </summary>
        public void AddGrammarSymbol(IGrammarSymbol grammarSymbol) {
            m_bodyGrammarSymbols.Add(grammarSymbol);
        }

        public INonterminalSymbol HeadNonterminalSymbol {
            get {
                return m_headNonterminalSymbol;
            }
        }

        public IList<IGrammarSymbol> BodyGrammarSymbols {
            get {
                return m_bodyGrammarSymbols;
            }
        }

        public override int GetHashCode() {
            return m_headNonterminalSymbol.GetHashCode() ^ m_bodyGrammarSymbols.GetHashCode();
        }

        public override bool Equals(object obj) {
            if (obj == null || GetType() != obj.GetType()) {
                return false;
            }
            Production mine = (Production)obj;
            if (!m_headNonterminalSymbol.Equals(mine.m_headNonterminalSymbol)) {
                return false;
            }
            return CollectionMethods.AreElementsPairwiseEqual(m_bodyGrammarSymbols, mine.m_bodyGrammarSymbols);
        }

        /// <summary>
        /// Prints the head, then "-&gt;", then the body symbols.
        /// </summary>
        public override string ToString() {
            return m_headNonterminalSymbol + "->" + CollectionMethods.ToString(m_bodyGrammarSymbols, "  ");
        }

        public ISemanticsBuilder SemanticsBuilder {
            get {
                return m_semanticsBuilder;
            }
            set {
                m_semanticsBuilder = value;
            }
        }
    }
}

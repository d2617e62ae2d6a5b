/*
 * Named grammar symbols and the nodes of a parse tree built from them. A symbol is identified by
 * its name within its exact runtime type. A ParserTreeNode either wraps a scanned Token and takes
 * that token's terminal symbol, or stands for a reduced Production and takes its head nonterminal
 * and head index, and then gathers its children.
 */
using System;
using Jalrelix.Utility;

namespace Jalrelix.Parsing {

    [Serializable]
    public class GrammarSymbol : IGrammarSymbol {

        private readonly string m_name;

        public GrammarSymbol(string name) {
            m_name = name;
        }

        public string Name {
            get {
                return m_name;
            }
        }

        public override string ToString() {
            return m_name;
        }

        public override int GetHashCode() {
            return m_name.GetHashCode();
        }

        /// <summary>
        /// Comparing exact runtime types keeps a terminal and a nonterminal with the same name
        /// unequal, even though both hash to the same value from that name.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj == null || GetType() != obj.GetType()) {
                return false;
            }
            GrammarSymbol grammarSymbol = (GrammarSymbol)obj;
            return ObjectMethods.SafeEquals(m_name, grammarSymbol.m_name);
        }
    }

    [Serializable]
    public class NonterminalSymbol : GrammarSymbol, INonterminalSymbol {

        public NonterminalSymbol(string name) : base(name) {
        }
    }

    public class ParserTreeNode {

        private Token m_token;
        private IGrammarSymbol m_parent;
        private System.Collections.Generic.List<ParserTreeNode> m_children;
        private int m_headIndex;

        public Token Token {
            get { return m_token; }
        }

        public IGrammarSymbol Parent {
            get { return m_parent; }
        }

        /// <summary>
        /// Null for a node on which AddChild was never called, such as a token leaf.
        /// </summary>
        public System.Collections.Generic.IEnumerable<ParserTreeNode> Children {
            get { return m_children; }
        }

        public int HeadIndex {
            get { return m_headIndex; }
        }

        public ParserTreeNode(Production production) {
            m_parent = production.HeadNonterminalSymbol;
            m_headIndex = production.HeadIndex;
        }

        public ParserTreeNode(Token token) {
            m_token = token;
            m_parent = token.TerminalSymbol;
        }

        /// <summary>
        /// Each child goes to the front, so a caller that adds children while popping them off a
        /// stack, rightmost symbol first, ends up with them in body order.
        /// </summary>
        public void AddChild(ParserTreeNode child) {
            if (m_children == null) {
                m_children = new System.Collections.Generic.List<ParserTreeNode>();
            }
            m_children.Insert(0, child);
        }
    }
}

/*
 * One frame of a parser stack, held as a linked list with no setters. Each frame keeps a state
 * index, a semantic value and a tree node, and points to the frame beneath it. Pushing creates a
 * new frame on top, while the frames below stay shared and unchanged.
 */
using Jalrelix.Utility;

namespace Jalrelix.Parsing {
    public class ParserStack {

        private int m_stateIndex;
        private object m_value;
        private ParserTreeNode m_tree;
        private ParserStack m_previousParserStack;

        public ParserStack(int stateIndex, object value, ParserTreeNode tree, ParserStack previousParserStack) {
            m_stateIndex = stateIndex;
            m_value = value;
            m_tree = tree;
            m_previousParserStack = previousParserStack;
        }

        public int StateIndex {
            get { return m_stateIndex; }
        }

        public object Value {
            get { return m_value; }
        }
        
        public ParserTreeNode Tree {
            get { return m_tree; }
        }

        public ParserStack PreviousParserStack {
            get { return m_previousParserStack; }
        }

        /// <summary>
        /// Lists state indices from the top down; for example, "5 2 0" means the bottom frame holds
        /// state 0.
        /// </summary>
        public override string ToString() {
            string result = m_stateIndex.ToString();
            if (m_previousParserStack != null) {
                result += " " + m_previousParserStack.ToString();
            }
            return result;
        }
    }
}

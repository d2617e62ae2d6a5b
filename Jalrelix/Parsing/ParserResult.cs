/*
 * Pairs a result object with a ParserTreeNode tree; both are set at construction and exposed
 * read-only.
 */
namespace Jalrelix.Parsing
{
    public class ParserResult
    {
        public ParserResult(object _object, ParserTreeNode tree)
        {
            m_object = _object;
            m_tree = tree;
        }

        public object Object { get { return m_object; } }
        public ParserTreeNode Tree { get { return m_tree; } }

        private object m_object;
        private ParserTreeNode m_tree;
    }
}

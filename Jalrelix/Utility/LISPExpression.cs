using System;
using System.Collections.Generic;
using System.Text;

namespace Jalrelix.Utility
{
    /// <summary>
    /// A node of a LISP-style expression: either an atom (an identifier, a string or a number,
    /// kept as its text) or a list of expressions. ToString gives the text form, e.g.
    /// (Word "###2###" "sales" nil false).
    /// </summary>
    [Serializable]
    public class LISPExpression
    {
        #region Data members

        private LISPTokenTypeEnum m_atomType;
        private string m_text;
        private List<LISPExpression> m_items;

        #endregion

        #region Constructors

        /// <summary>
        /// An atom; atomType is Identifier, String or Number.
        /// </summary>
        public LISPExpression(LISPTokenTypeEnum atomType, string text)
        {
            m_atomType = atomType;
            m_text = text;
        }

        /// <summary>
        /// A list of the given expressions.
        /// </summary>
        public LISPExpression(IEnumerable<LISPExpression> items)
        {
            m_items = new List<LISPExpression>(items);
        }

        #endregion

        #region Access

        public bool IsList
        {
            get { return m_items != null; }
        }

        public bool IsAtom
        {
            get { return m_items == null; }
        }

        /// <summary>
        /// The kind of atom; meaningless for a list.
        /// </summary>
        public LISPTokenTypeEnum AtomType
        {
            get { return m_atomType; }
        }

        /// <summary>
        /// The text of an atom (for a string, without quotes); null for a list.
        /// </summary>
        public string Text
        {
            get { return m_text; }
        }

        /// <summary>
        /// The expressions of a list; null for an atom.
        /// </summary>
        public IList<LISPExpression> Items
        {
            get { return m_items; }
        }

        #endregion

        #region Text form

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            Write(builder);
            return builder.ToString();
        }

        private void Write(StringBuilder builder)
        {
            if (IsList)
            {
                builder.Append('(');
                for (int i = 0; i < m_items.Count; i++)
                {
                    if (i > 0)
                    {
                        builder.Append(' ');
                    }
                    m_items[i].Write(builder);
                }
                builder.Append(')');
            }
            else if (m_atomType == LISPTokenTypeEnum.String)
            {
                // Quotes and backslashes inside the string are escaped with a backslash.
                builder.Append('"');
                builder.Append(m_text.Replace("\\", "\\\\").Replace("\"", "\\\""));
                builder.Append('"');
            }
            else
            {
                builder.Append(m_text);
            }
        }

        #endregion
    }
}

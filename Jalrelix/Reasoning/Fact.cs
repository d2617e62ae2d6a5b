using System;
using System.Collections.Generic;

using Jalrelix.Logic;
using Jalrelix.QuestionSemantics;
using Jalrelix.Utility;

namespace Jalrelix.Reasoning
{
    /// <summary>
    /// One piece of knowledge about a referent: a category, the value it has for the referent and,
    /// for facts that relate two things, a second argument (another referent, a formula, a list of
    /// parameters...). Facts are immutable and compared by value.
    /// </summary>
    [Serializable]
    public class Fact
    {
        private CategoryEnum m_category;
        private object m_value;
        private Referent m_referent1;
        private object m_argument2;

        /// <summary>
        /// A fact about a single referent.
        /// </summary>
        public Fact(CategoryEnum category, object value, Referent referent) : this(category, value, referent, null)
        {
        }

        /// <summary>
        /// A fact relating a referent to a second argument.
        /// </summary>
        public Fact(CategoryEnum category, object value, Referent referent1, object argument2)
        {
            m_category = category;
            m_value = value;
            m_referent1 = referent1;
            m_argument2 = argument2;
        }

        /// <summary>
        /// The category of the fact.
        /// </summary>
        public CategoryEnum Category
        {
            get { return m_category; }
        }

        /// <summary>
        /// The value the fact gives its category.
        /// </summary>
        public object Value
        {
            get { return m_value; }
        }

        /// <summary>
        /// The referent the fact is about.
        /// </summary>
        public Referent Referent1
        {
            get { return m_referent1; }
        }

        /// <summary>
        /// The second argument, null for a fact about a single referent.
        /// </summary>
        public object Argument2
        {
            get { return m_argument2; }
        }

        /// <summary>
        /// The referents the fact mentions: the first referent and the second argument when that
        /// is a referent.
        /// </summary>
        public IEnumerable<Referent> Referents
        {
            get
            {
                List<Referent> result = new List<Referent>();
                if (m_referent1 != null)
                {
                    result.Add(m_referent1);
                }
                Referent referent2 = m_argument2 as Referent;
                if (referent2 != null)
                {
                    result.Add(referent2);
                }
                return result;
            }
        }

        /// <summary>
        /// Returns a new fact in which the first referent, and the second argument when it is a
        /// referent, are replaced by newReferent wherever they equal oldReferent.
        /// </summary>
        public Fact Replace(Referent oldReferent, Referent newReferent)
        {
            Referent referent1 = oldReferent.SafeEquals(m_referent1) ? newReferent : m_referent1;
            object argument2 = (m_argument2 is Referent && oldReferent.SafeEquals(m_argument2)) ? newReferent : m_argument2;
            return new Fact(m_category, m_value, referent1, argument2);
        }

        public override bool Equals(object obj)
        {
            Fact right = obj as Fact;
            if (right == null)
            {
                return false;
            }
            return m_category == right.m_category &&
                m_value.SafeEquals(right.m_value) &&
                m_referent1.SafeEquals(right.m_referent1) &&
                m_argument2.SafeEquals(right.m_argument2);
        }

        public override int GetHashCode()
        {
            return m_category.GetHashCode() ^
                m_value.SafeHash() ^
                m_referent1.SafeHash() ^
                (m_argument2.SafeHash() * 31);
        }

        public override string ToString()
        {
            string result = "(" + m_category + " " + m_value.SafeToString() + " " + m_referent1.SafeToString();
            if (m_argument2 != null)
            {
                result += " " + m_argument2.SafeToString();
            }
            return result + ")";
        }
    }
}

/*
 * Holds two values set once by the constructor and read through First and Second; with no setters
 * and private fields, a pair does not change after it is built.
 */
using System;

namespace Jalrelix.Utility
{
    /// <summary>
    /// Two values kept together.
    /// </summary>
    [Serializable]
    public class Pair<TFirst, TSecond>
    {
        private TFirst m_first;
        private TSecond m_second;

        /// <summary>
        /// Equals and GetHashCode are not overridden, so two pairs holding equal values are still
        /// unequal, and count as different dictionary keys.
        /// </summary>
        public Pair(TFirst first, TSecond second)
        {
            m_first = first;
            m_second = second;
        }

        public TFirst First
        {
            get { return m_first; }
        }

        public TSecond Second
        {
            get { return m_second; }
        }
    }
}

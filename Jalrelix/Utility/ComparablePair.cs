/*
 * Holds two values and orders pairs through the Comparable base: pairs of another type sort by
 * type name, and only pairs of the same type reach the value comparison, so Equals and hashing
 * follow both values.
 */
using System;

namespace Jalrelix.Utility
{
    /// <summary>
    /// A pair ordered by its first value, then by its second; used to sort values by a key.
    /// Both values must be IComparable (or null).
    /// </summary>
    [Serializable]
    public class ComparablePair<TFirst, TSecond> : Comparable
    {
        private TFirst m_first;
        private TSecond m_second;

        public ComparablePair(TFirst first, TSecond second)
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

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ ObjectMethods.SafeHash(m_first) ^ ObjectMethods.SafeHash(m_second);
        }

        public override int CompareTo(object obj)
        {
            // A nonzero base result means obj is null or of another type; returning it first keeps
            // the cast below from failing.
            int result = base.CompareTo(obj);
            if (result != 0)
            {
                return result;
            }

            ComparablePair<TFirst, TSecond> other = (ComparablePair<TFirst, TSecond>)obj;
            // Casting to IComparable throws InvalidCastException for a non-null value that does
            // not implement it.
            result = ComparableMethods.Compare((IComparable)m_first, (IComparable)other.m_first);
            if (result != 0)
            {
                return result;
            }
            return ComparableMethods.Compare((IComparable)m_second, (IComparable)other.m_second);
        }

        public override string ToString()
        {
            return "(" + ObjectMethods.SafeToString(m_first) + ", " + ObjectMethods.SafeToString(m_second) + ")";
        }
    }
}

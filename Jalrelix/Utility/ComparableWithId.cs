/*
 * Gives each instance an id when it is built and orders objects first by the base class's
 * comparison, then by that id, so two distinct objects of one type never compare as 0. The hash
 * code comes from the same id.
 */
using System;

namespace Jalrelix.Utility
{
    [Serializable]
    public class ComparableWithId : Comparable
    {
        private long m_id = IdGenerator.GenerateId();

        public ComparableWithId()
        {
        }

        public override int GetHashCode()
        {
            return m_id.GetHashCode();
        }

        /// <summary>
        /// When the base comparison is 0, the id settles the order, so an earlier-built object of
        /// the same type sorts first.
        /// </summary>
        public override int CompareTo(object obj)
        {
            // compare on the type level
            int comp = base.CompareTo(obj);
            if (comp != 0)
            {
                return comp;
            }

            // compare on Id
            ComparableWithId cw = obj as ComparableWithId;                   
            return m_id.CompareTo(cw.m_id);
        }
    }
}

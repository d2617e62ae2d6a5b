using System;
using System.Threading;

namespace Jalrelix.Utility
{
    /// <summary>
    /// Use this method to get a uniquie Identifier for each class that derives from
    /// ComparableWithId. This will help compare such object types, without
    /// corrupting the serializability.
    /// </summary>
    public class IdGenerator
    {
        /// <summary>
        /// Starts at the process's start time in ticks, so objects made in a later run get other
        /// ids than those loaded from a file saved by an earlier run.
        /// </summary>
        private static long m_idGenerator = DateTime.UtcNow.Ticks;

        public static long GenerateId()
        {
            return Interlocked.Increment(ref m_idGenerator);
        }
    }
}

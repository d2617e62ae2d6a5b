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
        private static long m_idGenerator;

        /// <summary>
        /// Interlocked keeps ids unique across threads, and the first id is 1. Ids restart with
        /// each process.
        /// </summary>
        public static long GenerateId()
        {
            return Interlocked.Increment(ref m_idGenerator);
        }
    }
}

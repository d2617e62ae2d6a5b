using System;
using System.Collections.Generic;

using Jalrelix.Utility;

namespace Jalrelix.Reasoning
{
    /// <summary>
    /// A condition over the facts of a world, with int variables that matching binds.
    /// </summary>
    public abstract class Condition
    {
        /// <summary>
        /// Adds to result every assignment that extends the given one and under which the
        /// condition holds in the world, and returns result. Equal assignments are kept once.
        /// </summary>
        public abstract IEnumerable<Assignment> Holds(SimpleWorld world, Assignment assignment, Set<Assignment> result);
    }
}

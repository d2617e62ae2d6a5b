using System.Collections.Generic;

namespace Jalrelix.Utility
{
    /// <summary>
    /// A general interface that can build semantic values from a range of args.
    /// </summary>
    public interface ISemanticsBuilder
    {
        /// <summary>
        /// The meaning of each position in args is up to the implementation.
        /// </summary>
        object Build(IList<object> args);
    }
}

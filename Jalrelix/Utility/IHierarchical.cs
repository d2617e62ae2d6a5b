/*
 * Contract for comparable hierarchy nodes: child registration plus parent, child, ancestor and
 * descendant enumeration.
 */
using System;
using System.Collections.Generic;

namespace Jalrelix.Utility
{
    public interface IHierarchical<T> : IComparable where T : IComparable
    {
        void RegisterChild(T child);
        IEnumerable<T> Parents { get; }
        IEnumerable<T> Children { get; }
        IEnumerable<T> Ancestors { get; }
        IEnumerable<T> Descendants { get; }
    }
}

using System;

namespace Jalrelix.Utility
{
    /// <summary>
    /// Null-safe forms of the object methods, callable as static methods or as extensions.
    /// </summary>
    public static class ObjectMethods
    {
        /// <summary>
        /// True when both are null or a.Equals(b).
        /// </summary>
        public static bool SafeEquals(this object a, object b)
        {
            return ComparableMethods.Equals(a, b);
        }

        /// <summary>
        /// 0 for null, otherwise the object's hash code.
        /// </summary>
        public static int SafeHash(this object o)
        {
            return o == null ? 0 : o.GetHashCode();
        }

        /// <summary>
        /// "null" for null, otherwise the object's text.
        /// </summary>
        public static string SafeToString(this object o)
        {
            return o == null ? "null" : o.ToString();
        }

        /// <summary>
        /// The extension form of ComparableMethods.SafeCompare: null sorts first, values of
        /// different types are ordered by type name, others by their CompareTo.
        /// </summary>
        public static int SafeCompare(this IComparable a, IComparable b)
        {
            return ComparableMethods.SafeCompare(a, b);
        }
    }
}

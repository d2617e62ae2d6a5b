using System;
using System.Collections.Generic;

namespace Jalrelix.Utility
{
    /// <summary>
    /// String helpers, callable as static methods or as extensions.
    /// </summary>
    public static class StringMethods
    {
        /// <summary>
        /// The separator between the names in a list of names, e.g. "Country ID;State ID".
        /// </summary>
        private const char NameSeparator = ';';

        /// <summary>
        /// Indents every line after the first, so nested descriptions show their depth.
        /// </summary>
        public static string IndentNewLines(this string s)
        {
            return s.Replace("\n", "\n  ");
        }

        /// <summary>
        /// True for null and for "".
        /// </summary>
        public static bool IsEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        /// <summary>
        /// The parts of s between the occurrences of separator, empty parts included.
        /// </summary>
        public static IList<string> Split(this string s, string separator)
        {
            return s.Split(new string[] { separator }, StringSplitOptions.None);
        }

        /// <summary>
        /// Splits a semicolon-separated list of names, trimming each name and skipping empty ones. A
        /// null or empty string gives no names.
        /// </summary>
        public static IList<string> SplitNames(string namesString)
        {
            List<string> names = new List<string>();
            if (namesString == null)
            {
                return names;
            }
            foreach (string name in namesString.Split(NameSeparator))
            {
                string trimmed = name.Trim();
                if (trimmed.Length > 0)
                {
                    names.Add(trimmed);
                }
            }
            return names;
        }
    }
}

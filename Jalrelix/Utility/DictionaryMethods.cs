using System;
using System.Collections.Generic;
using System.Text;

namespace Jalrelix.Utility
{
    /// <summary>
    /// Dictionary helpers, callable as static methods or as extensions. Where two dictionaries
    /// hold the same key, the value of the later one wins.
    /// </summary>
    public static class DictionaryMethods
    {
        /// <summary>
        /// Copies every entry of source into target, replacing values of keys already there.
        /// </summary>
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> target, IDictionary<TKey, TValue> source)
        {
            if (source == null)
            {
                return;
            }
            foreach (KeyValuePair<TKey, TValue> entry in source)
            {
                target[entry.Key] = entry.Value;
            }
        }

        /// <summary>
        /// A new dictionary with the entries of source.
        /// </summary>
        public static Dictionary<TKey, TValue> CreateDictionary<TKey, TValue>(this IDictionary<TKey, TValue> source)
        {
            // A null dictionary counts as empty, as callers pass null for "none".
            return source == null ? new Dictionary<TKey, TValue>() : new Dictionary<TKey, TValue>(source);
        }

        /// <summary>
        /// A new dictionary with the one entry key -> value.
        /// </summary>
        public static Dictionary<TKey, TValue> CreateDictionary<TKey, TValue>(TKey key, TValue value)
        {
            Dictionary<TKey, TValue> result = new Dictionary<TKey, TValue>();
            result[key] = value;
            return result;
        }

        /// <summary>
        /// A new dictionary mapping each pair's First to its Second.
        /// </summary>
        public static Dictionary<TKey, TValue> FromPairs<TKey, TValue>(IEnumerable<Pair<TKey, TValue>> pairs)
        {
            Dictionary<TKey, TValue> result = new Dictionary<TKey, TValue>();
            foreach (Pair<TKey, TValue> pair in pairs)
            {
                result[pair.First] = pair.Second;
            }
            return result;
        }

        /// <summary>
        /// A new dictionary with the entries of left and right.
        /// </summary>
        public static IDictionary<TKey, TValue> Union<TKey, TValue>(this IDictionary<TKey, TValue> left, IDictionary<TKey, TValue> right)
        {
            Dictionary<TKey, TValue> result = CreateDictionary(left);
            AddRange(result, right);
            return result;
        }

        /// <summary>
        /// A new dictionary with the entries of d whose key is among keys.
        /// </summary>
        public static IDictionary<TKey, TValue> IntersectKeys<TKey, TValue>(this IDictionary<TKey, TValue> d, IEnumerable<TKey> keys)
        {
            Dictionary<TKey, TValue> result = new Dictionary<TKey, TValue>();
            foreach (TKey key in keys)
            {
                TValue value;
                if (d.TryGetValue(key, out value))
                {
                    result[key] = value;
                }
            }
            return result;
        }

        /// <summary>
        /// Removes the entries of the given keys from d; keys not in d are ignored.
        /// </summary>
        public static void RemoveKeys<TKey, TValue>(this IDictionary<TKey, TValue> d, IEnumerable<TKey> keys)
        {
            foreach (TKey key in keys)
            {
                d.Remove(key);
            }
        }

        /// <summary>
        /// The entries as "key=value" joined by separator.
        /// </summary>
        public static string ToString<TKey, TValue>(IDictionary<TKey, TValue> d, string separator)
        {
            StringBuilder builder = new StringBuilder();
            bool isFirst = true;
            foreach (KeyValuePair<TKey, TValue> entry in d)
            {
                if (!isFirst)
                {
                    builder.Append(separator);
                }
                builder.Append(ObjectMethods.SafeToString(entry.Key));
                builder.Append('=');
                builder.Append(ObjectMethods.SafeToString(entry.Value));
                isFirst = false;
            }
            return builder.ToString();
        }
    }
}

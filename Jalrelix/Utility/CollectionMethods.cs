using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Jalrelix.Utility
{
    /// <summary>
    /// Helpers for collections, callable both as static methods and as extension methods. Items
    /// are compared with Equals (null-safe) unless said otherwise. Methods that build a new
    /// collection leave their arguments unchanged and keep the order of the items.
    /// </summary>
    public static class CollectionMethods
    {
        #region Tests

        public static bool IsEmpty<T>(this IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                return false;
            }
            return true;
        }

        public static bool IsEmptyOrNull<T>(this IEnumerable<T> items)
        {
            return items == null || IsEmpty(items);
        }

        public static int Count<T>(this IEnumerable<T> items)
        {
            ICollection<T> collection = items as ICollection<T>;
            if (collection != null)
            {
                return collection.Count;
            }
            int count = 0;
            foreach (T item in items)
            {
                count++;
            }
            return count;
        }

        public static bool Contains<T>(this IEnumerable<T> items, T item)
        {
            Set<T> set = items as Set<T>;
            if (set != null)
            {
                return set.Contains(item);
            }
            foreach (T candidate in items)
            {
                if (ObjectMethods.SafeEquals(candidate, item))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The index of the first item equal to item, or -1.
        /// </summary>
        public static int Find<T>(this IEnumerable<T> items, T item)
        {
            int index = 0;
            foreach (T candidate in items)
            {
                if (ObjectMethods.SafeEquals(candidate, item))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        public static bool IsSubsetOf<T>(this IEnumerable<T> subset, IEnumerable<T> superset)
        {
            Set<T> supersetSet = CreateSet(superset);
            foreach (T item in subset)
            {
                if (!supersetSet.Contains(item))
                {
                    return false;
                }
            }
            return true;
        }

        public static bool DoesContainDuplicates<T>(IEnumerable<T> items)
        {
            Set<T> seen = new Set<T>();
            foreach (T item in items)
            {
                if (!seen.Add(item))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when both lists have the same number of items and the items at each position
        /// are equal.
        /// </summary>
        public static bool AreElementsPairwiseEqual<T>(this IList<T> left, IList<T> right)
        {
            if (left.Count != right.Count)
            {
                return false;
            }
            for (int i = 0; i < left.Count; i++)
            {
                if (!ObjectMethods.SafeEquals(left[i], right[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True when all values are true (also when there are none).
        /// </summary>
        public static bool And(IEnumerable<bool> values)
        {
            foreach (bool value in values)
            {
                if (!value)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True when at least one value is true.
        /// </summary>
        public static bool Or(IEnumerable<bool> values)
        {
            foreach (bool value in values)
            {
                if (value)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Picking items

        /// <summary>
        /// The first item; throws when there is none.
        /// </summary>
        public static T First<T>(this IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                return item;
            }
            throw new ArgumentException("The collection is empty.", "items");
        }

        /// <summary>
        /// The first item, or defaultValue when there is none.
        /// </summary>
        public static T First<T>(this IEnumerable<T> items, T defaultValue)
        {
            foreach (T item in items)
            {
                return item;
            }
            return defaultValue;
        }

        /// <summary>
        /// The last item, or defaultValue when there is none.
        /// </summary>
        public static T Last<T>(this IEnumerable<T> items, T defaultValue)
        {
            T result = defaultValue;
            foreach (T item in items)
            {
                result = item;
            }
            return result;
        }

        /// <summary>
        /// The only item; throws unless there is exactly one.
        /// </summary>
        public static T TheOne<T>(this IEnumerable<T> items)
        {
            T result = default(T);
            int count = 0;
            foreach (T item in items)
            {
                result = item;
                count++;
                if (count > 1)
                {
                    break;
                }
            }
            if (count != 1)
            {
                throw new ArgumentException("Expected exactly one item, found " + (count == 0 ? "none" : "more") + ".", "items");
            }
            return result;
        }

        /// <summary>
        /// The only item, or defaultValue when there is none; throws when there is more than one.
        /// </summary>
        public static T TheOne<T>(this IEnumerable<T> items, T defaultValue)
        {
            T result = defaultValue;
            int count = 0;
            foreach (T item in items)
            {
                result = item;
                count++;
                if (count > 1)
                {
                    throw new ArgumentException("Expected at most one item, found more.", "items");
                }
            }
            return result;
        }

        /// <summary>
        /// The first item after item that passes filter (a null filter passes every item), or
        /// the default of T when there is none.
        /// </summary>
        public static T Follows<T>(this IEnumerable<T> items, T item, Predicate<T> filter)
        {
            bool isFound = false;
            foreach (T candidate in items)
            {
                if (isFound)
                {
                    if (filter == null || filter(candidate))
                    {
                        return candidate;
                    }
                }
                else if (ObjectMethods.SafeEquals(candidate, item))
                {
                    isFound = true;
                }
            }
            return default(T);
        }

        #endregion

        #region New collections

        public static IList<T> CreateList<T>(this IEnumerable<T> items)
        {
            return new List<T>(items);
        }

        public static Set<T> CreateSet<T>(this IEnumerable<T> items)
        {
            Set<T> result = new Set<T>();
            result.AddRange(items);
            return result;
        }

        /// <summary>
        /// A new set with the items and item.
        /// </summary>
        public static Set<T> Add<T>(this IEnumerable<T> items, T item)
        {
            Set<T> result = CreateSet(items);
            result.Add(item);
            return result;
        }

        /// <summary>
        /// Items of left, then those of right not already in it.
        /// </summary>
        public static Set<T> Union<T>(this IEnumerable<T> left, IEnumerable<T> right)
        {
            Set<T> result = CreateSet(left);
            result.AddRange(right);
            return result;
        }

        /// <summary>
        /// Items of left that are also in right, in the order of left.
        /// </summary>
        public static Set<T> Intersect<T>(this IEnumerable<T> left, IEnumerable<T> right)
        {
            Set<T> rightSet = CreateSet(right);
            Set<T> result = new Set<T>();
            foreach (T item in left)
            {
                if (rightSet.Contains(item))
                {
                    result.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// Items of left that are not in right.
        /// </summary>
        public static Set<T> Subtract<T>(this IEnumerable<T> left, IEnumerable<T> right)
        {
            Set<T> result = CreateSet(left);
            result.RemoveRange(right);
            return result;
        }

        /// <summary>
        /// Items of left other than item.
        /// </summary>
        public static Set<T> Subtract<T>(this IEnumerable<T> left, T item)
        {
            Set<T> result = CreateSet(left);
            result.Remove(item);
            return result;
        }

        /// <summary>
        /// Converts every item with converter; a null converter casts each item to TOut.
        /// </summary>
        public static IEnumerable<TOut> Cast<TIn, TOut>(this IEnumerable<TIn> items, Converter<TIn, TOut> converter)
        {
            List<TOut> result = new List<TOut>();
            foreach (TIn item in items)
            {
                if (converter == null)
                {
                    result.Add((TOut)(object)item);
                }
                else
                {
                    result.Add(converter(item));
                }
            }
            return result;
        }

        public static IEnumerable<T> Reverse<T>(this IEnumerable<T> items)
        {
            List<T> result = new List<T>(items);
            result.Reverse();
            return result;
        }

        /// <summary>
        /// The items from start to the end of the list.
        /// </summary>
        public static List<T> SubList<T>(this IList<T> list, int start)
        {
            return SubList(list, start, list.Count - start);
        }

        public static List<T> SubList<T>(this IList<T> list, int start, int count)
        {
            List<T> result = new List<T>(count);
            for (int i = start; i < start + count; i++)
            {
                result.Add(list[i]);
            }
            return result;
        }

        /// <summary>
        /// A copy of the list with every item equal to oldItem replaced by newItem.
        /// </summary>
        public static List<T> ReplaceAll<T>(this IList<T> list, T oldItem, T newItem)
        {
            List<T> result = new List<T>(list.Count);
            foreach (T item in list)
            {
                result.Add(ObjectMethods.SafeEquals(item, oldItem) ? newItem : item);
            }
            return result;
        }

        /// <summary>
        /// The items sorted by their IComparable order; items that compare equal keep their
        /// order.
        /// </summary>
        public static IEnumerable<T> DefaultSort<T>(this IEnumerable<T> items)
        {
            List<T> list = new List<T>(items);
            List<int> positions = new List<int>(list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                positions.Add(i);
            }
            positions.Sort(delegate(int a, int b)
            {
                int result = CompareItems(list[a], list[b]);
                return result != 0 ? result : a.CompareTo(b);
            });
            List<T> sorted = new List<T>(list.Count);
            foreach (int position in positions)
            {
                sorted.Add(list[position]);
            }
            return sorted;
        }

        #endregion

        #region Changing a list

        public static void AddIfNotPresent<T>(this List<T> list, T item)
        {
            if (!list.Contains(item))
            {
                list.Add(item);
            }
        }

        public static void AddIfNotPresent<T>(this List<T> list, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                AddIfNotPresent(list, item);
            }
        }

        #endregion

        #region Comparing and hashing

        /// <summary>
        /// Compares item by item; at the first difference that decides, otherwise the shorter
        /// sequence comes first. Items are compared through IComparable.
        /// </summary>
        public static int Compare<T>(IEnumerable<T> left, IEnumerable<T> right)
        {
            using (IEnumerator<T> leftEnumerator = left.GetEnumerator())
            using (IEnumerator<T> rightEnumerator = right.GetEnumerator())
            {
                while (true)
                {
                    bool hasLeft = leftEnumerator.MoveNext();
                    bool hasRight = rightEnumerator.MoveNext();
                    if (!hasLeft || !hasRight)
                    {
                        return hasLeft ? 1 : (hasRight ? -1 : 0);
                    }
                    int result = CompareItems(leftEnumerator.Current, rightEnumerator.Current);
                    if (result != 0)
                    {
                        return result;
                    }
                }
            }
        }

        /// <summary>
        /// Sets are compared regardless of the order their items were added in: both are sorted
        /// first, so sets that are Equal compare as 0.
        /// </summary>
        public static int Compare<T>(Set<T> left, Set<T> right)
        {
            return Compare<T>(DefaultSort(left), DefaultSort(right));
        }

        /// <summary>
        /// A hash of seed and the items that does not depend on their order.
        /// </summary>
        public static int GetHashCode<T>(int seed, IEnumerable<T> items)
        {
            int hash = 0;
            unchecked
            {
                foreach (T item in items)
                {
                    hash += ObjectMethods.SafeHash(item);
                }
            }
            return seed ^ hash;
        }

        private static int CompareItems<T>(T a, T b)
        {
            object left = a;
            object right = b;
            if ((left == null || left is IComparable) && (right == null || right is IComparable))
            {
                return ComparableMethods.Compare((IComparable)left, (IComparable)right);
            }
            if (ObjectMethods.SafeEquals(left, right))
            {
                return 0;
            }
            throw new ArgumentException("Items of type " + (left ?? right).GetType().FullName + " cannot be ordered.");
        }

        #endregion

        #region Text

        /// <summary>
        /// The items' texts joined by separator; a null item shows as "null".
        /// </summary>
        public static string ToString<T>(this IEnumerable<T> items, string separator)
        {
            StringBuilder builder = new StringBuilder();
            bool isFirst = true;
            foreach (T item in items)
            {
                if (!isFirst)
                {
                    builder.Append(separator);
                }
                builder.Append(ObjectMethods.SafeToString(item));
                isFirst = false;
            }
            return builder.ToString();
        }

        /// <summary>
        /// The items' texts joined by single spaces.
        /// </summary>
        public static string ToString<T>(IEnumerable<T> items)
        {
            return ToString(items, " ");
        }

        #endregion
    }
}

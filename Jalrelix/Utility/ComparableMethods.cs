/*
 * Null-aware equality and three-way comparison helpers that turn the answers of Equals and
 * CompareTo into boolean operators and results of -1, 0 or 1. The operator methods route to Equals
 * or Compare. CompareBase and the IComparable form of SafeCompare also order values of different
 * runtime types by the full names of their types.
 */
using System;


namespace Jalrelix.Utility
{
    public class ComparableMethods
    {
        /// <summary>
        /// Handles nulls itself, so two nulls are equal and one null is unequal to anything.
        /// Otherwise the answer comes from a's own Equals override. Inside this class, calls to
        /// Equals(x, y) bind to this method.
        /// </summary>
        public static bool Equals(object a, object b)
        {
            if (a == null && b == null)
            {
                return true;
            }
            else if (a == null || b == null)
            {
                return false;
            }
            else
            {
                return a.Equals(b);
            }
        }
        /// <summary>
        /// Equality follows Equals rather than CompareTo, so a type whose CompareTo returns 0 for
        /// two objects that Equals calls different will fail this test.
        /// </summary>
        public static bool OpEquals(IComparable a, IComparable b)
        {
            return Equals(a, b);
        }

        public static bool OpNotEquals(IComparable a, IComparable b)
        {
            return !Equals(a, b);
        }

        public static bool OpLessThan(IComparable a, IComparable b)
        {
            return Compare(a, b) < 0;
        }

        public static bool OpMoreThan(IComparable a, IComparable b)
        {
            return Compare(a, b) > 0;
        }

        public static bool OpLessThanOrEqual(IComparable a, IComparable b)
        {
            return Compare(a, b) <= 0;
        }

        public static bool OpMoreThanOrEqual(IComparable a, IComparable b)
        {
            return Compare(a, b) >= 0;
        }



        /// <summary>
        /// Meant as a first step for CompareTo implementations: a nonzero result settles the order,
        /// and 0 means both are the same runtime type, so the caller goes on to compare its own
        /// fields. A non-null a against a null obj gives 1, which puts null first.
        /// </summary>
        internal static int CompareBase(object a, object obj)
        {
            // a must not be null
            if(object.ReferenceEquals(a, null))
            {
                throw new ArgumentNullException("a cannot be null");
            }

            // null are always sorted to the left
            if (obj == null)
            {
                return 1;
            }

            // check if we are of the same type
            if (a.GetType() != obj.GetType())
            {
                // this is like this to ensure antisymmetry
                // we must ensure that GetType().FullName gives distinct results for each class we compare
                return Math.Sign(a.GetType().FullName.CompareTo(obj.GetType().FullName));
            }            

            return 0;
        }

        /// <summary>
        /// Null sorts before any non-null value. Math.Sign normalises the result, so a CompareTo
        /// that returns 42 yields 1.
        /// </summary>
        public static int Compare(IComparable a, IComparable b)
        {
            if (object.ReferenceEquals(a, null) && object.ReferenceEquals(b, null))
            {
                return 0;
            }
            else if (object.ReferenceEquals(a, null))
            {
                return -1;
            }
            else if (object.ReferenceEquals(b, null))
            {
                return 1;
            }
            else
            {
                return Math.Sign(a.CompareTo(b));
            }
        }

        /// <summary>
        /// Uses explicit comparisons rather than subtraction: int.MinValue - 1 would overflow to
        /// int.MaxValue and flip the sign.
        /// </summary>
        public static int SafeCompare(int a, int b)
        {
            if (a < b)
            {
                return -1;
            }
            else if (a > b)
            {
                return 1;
            }
            else
            {
                return 0;
            }
       }

        public static int SafeCompare(long a, long b)
        {
            if (a < b)
            {
                return -1;
            }
            else if (a > b)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        public static int SafeCompare(string a, string b)
        {
            // Comparing to null
            if (object.ReferenceEquals(a, null) && object.ReferenceEquals(b, null))
            {
                return 0;
            }
            else if (object.ReferenceEquals(a, null))
            {
                return -1;
            }
            else if (object.ReferenceEquals(b, null))
            {
                return 1;
            }

            return Math.Sign(a.CompareTo(b));
        }

        /// <summary>
        /// Compares type names before values, so CompareTo never sees mixed types. An int 5 against
        /// the string "a" compares "System.Int32" with "System.String" and returns -1 without
        /// calling Int32.CompareTo.
        /// </summary>
        public static int SafeCompare(IComparable a, IComparable b)
        {
            // Comparing to null
            if (object.ReferenceEquals(a, null) && object.ReferenceEquals(b, null))
            {
                return 0;
            }
            else if (object.ReferenceEquals(a, null))
            {
                return -1;
            }
            else if (object.ReferenceEquals(b, null))
            {
                return 1;
            }

            // compare on the type level first
            int typeCompare = Math.Sign(a.GetType().FullName.CompareTo(b.GetType().FullName));
            if (typeCompare != 0)
            {
                return typeCompare;
            }

            return Math.Sign(a.CompareTo(b));
        }


    }
}

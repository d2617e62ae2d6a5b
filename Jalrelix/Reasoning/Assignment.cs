using System;
using System.Collections.Generic;
using System.Text;

using Jalrelix.Utility;

namespace Jalrelix.Reasoning
{
    /// <summary>
    /// Values bound to condition variables (ints). An assignment does not change once made:
    /// Extend gives a new one with one more binding. Two assignments are equal when they bind the
    /// same variables to equal values.
    /// </summary>
    public class Assignment
    {
        private Dictionary<int, object> m_values = new Dictionary<int, object>();

        /// <summary>
        /// The empty assignment, with no variable bound.
        /// </summary>
        public Assignment()
        {
        }

        /// <summary>
        /// A copy of the given assignment.
        /// </summary>
        public Assignment(Assignment assignment)
        {
            m_values = new Dictionary<int, object>(assignment.m_values);
        }

        /// <summary>
        /// The value bound to the variable, or null when the variable is unbound.
        /// </summary>
        public object Value(int variable)
        {
            object value;
            if (m_values.TryGetValue(variable, out value))
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// Whether the variable is bound (possibly to null).
        /// </summary>
        public bool IsBound(int variable)
        {
            return m_values.ContainsKey(variable);
        }

        /// <summary>
        /// A new assignment holding these bindings plus the variable bound to the value.
        /// </summary>
        public Assignment Extend(int variable, object value)
        {
            Assignment result = new Assignment(this);
            result.m_values[variable] = value;
            return result;
        }

        public override bool Equals(object obj)
        {
            Assignment right = obj as Assignment;
            if (right == null || m_values.Count != right.m_values.Count)
            {
                return false;
            }
            foreach (KeyValuePair<int, object> binding in m_values)
            {
                object rightValue;
                if (!right.m_values.TryGetValue(binding.Key, out rightValue) || !binding.Value.SafeEquals(rightValue))
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            // A sum, so the order of the bindings does not matter.
            int result = 0;
            foreach (KeyValuePair<int, object> binding in m_values)
            {
                result += binding.Key.GetHashCode() ^ binding.Value.SafeHash();
            }
            return result;
        }

        public override string ToString()
        {
            List<int> variables = new List<int>(m_values.Keys);
            variables.Sort();
            StringBuilder result = new StringBuilder("[");
            foreach (int variable in variables)
            {
                if (result.Length > 1)
                {
                    result.Append(", ");
                }
                result.Append(variable + "=" + m_values[variable].SafeToString());
            }
            result.Append("]");
            return result.ToString();
        }
    }
}

using System;
using System.Collections.Generic;

using Jalrelix.Utility;

namespace Jalrelix.Logic
{
	/// <summary>
	/// A value/functionterm.
	/// </summary>
	[Serializable]
	public class ValueFunctionTerm : Term
	{
		/// <summary>
		/// Create a value function term.
		///</summary>
		public ValueFunctionTerm(ValueFunctionEnum op, Term arg1) : this(op, new Term[] { arg1 })
		{
		}
	
		/// <summary>
		/// Shorthand for two arguments; it builds the same argument list as the enumerable
		/// constructor.
		/// </summary>
		public ValueFunctionTerm(ValueFunctionEnum op, Term arg1, Term arg2) : this(op, new Term[] { arg1, arg2 })
		{
		}

		public ValueFunctionTerm(ValueFunctionEnum op, IEnumerable<Term> args)
		{
			m_function = op;
			// A null args leaves the term with no arguments.
			if (args != null)
			{
				m_args.AddRange(args);
			}
		}

		/// <summary>
		/// What function to calculate.
		/// </summary>
		public ValueFunctionEnum Function
		{
			get
			{
				return m_function;
			}
		}
		
		/// <summary>
		/// The arguments to pass into the function.
		/// </summary>
		public IList<Term> Args
		{
			get
			{
				return m_args;
			}
		}
		
		/// <summary>
		/// TermVisitor accept method.
		/// </summary>
		/// <param name="termVisitor"></param>
		/// <returns>Value.</returns>
		public override T Visit<T>(TermVisitor<T> termVisitor)
		{
			return termVisitor.Visit(this);
		}
		
		/// <summary>
		/// Get hash code.
		/// </summary>
		/// <returns>Hash code.</returns>
		public override int GetHashCode()
		{
			int result = m_function.GetHashCode();
			foreach (Term arg in m_args)
			{
				// XOR ignores argument order, so reordered arguments hash alike, while CompareTo
				// still tells them apart.
				result ^= arg.GetHashCode();
			}
			return result;
		}
		
		/// <summary>
		/// Comparable method.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override int CompareTo(object obj)
		{
			int result = base.CompareTo(obj);
			if (result != 0)
			{
				return result;
			}
			ValueFunctionTerm x = obj as ValueFunctionTerm;
			// Compared by function first, then by the argument lists.
			result = ComparableMethods.SafeCompare(m_function, x.m_function);
			if (result != 0)
			{
				return result;
			}
			return CollectionMethods.Compare(m_args, x.m_args);
		}
		
		/// <summary>
		/// ToString method.
		/// </summary>
		/// <returns>String description.</returns>
		public override string ToString()
		{
			return "(" + m_function.ToString() + " " + m_args.ToString(" ") + ")";
		}

		/// <summary>
		/// The function.
		/// </summary>
		private ValueFunctionEnum m_function;

		/// <summary>
		/// The arguments.
		/// </summary>
		private List<Term> m_args = new List<Term>();
	}
}

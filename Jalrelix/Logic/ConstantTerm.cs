using System;

using Jalrelix.Utility;

namespace Jalrelix.Logic
{
	/// <summary>
	/// A constant term.
	/// </summary>
	[Serializable]
	public class ConstantTerm : Term
	{
		/// <summary>
		/// Create a constant term.
		/// </summary>
		/// <param name="value"></param>
		public ConstantTerm(IComparable value)
		{
			// A null value is allowed; hashing, comparing and printing all handle it.
			m_value = value;		
		}

		/// <summary>
		/// The value of the constant term.
		/// </summary>
		public IComparable Value
		{
			get
			{
				return m_value;
			}
		}

		/// <summary>
		/// TermVisitor accept method.
		/// </summary>
		/// <returns>Value of this term.</returns>
		public override T Visit<T>(TermVisitor<T> termVisitor)
		{
			return termVisitor.Visit(this);
		}

		/// <summary>
		/// Hash code.
		/// </summary>
		/// <returns>hash code</returns>
		public override int GetHashCode()
		{
			// SafeHash is used so a null constant still hashes.
			return ObjectMethods.SafeHash(m_value);
		}

		/// <summary>
		/// Comparable method.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override int CompareTo(object obj)
		{
			// The base comparison runs first; only when it returns zero is obj cast to
			// ConstantTerm, so the cast result is taken as non-null.
			int result = base.CompareTo(obj);
			if (result != 0)
			{
				return result;
			}
			ConstantTerm x = obj as ConstantTerm;

			// SafeCompare is used so null values still compare.
			return ComparableMethods.SafeCompare(m_value, x.m_value);
		}

		/// <summary>
		/// ToString method.
		/// </summary>
		/// <returns>Value string.</returns>
		public override string ToString()
		{
			// A null value prints as "null".
			if (m_value != null)
			{
				return m_value.ToString();
			}
			return "null";
		}

		/// <summary>
		/// The constant value.
		/// </summary>
		private IComparable m_value;
	}
}

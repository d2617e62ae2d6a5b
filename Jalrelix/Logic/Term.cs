using System;

using Jalrelix.Utility;

namespace Jalrelix.Logic
{
	/// <summary>
	/// The top level term classes.
	/// </summary>
	[Serializable]
	public abstract class Term : Comparable
	{
		/// <summary>
		/// Visiting method.
		/// </summary>
		/// <param name="termVisitor"></param>
		/// <returns>value</returns>
		public abstract T Visit<T>(TermVisitor<T> termVisitor);
	}
}

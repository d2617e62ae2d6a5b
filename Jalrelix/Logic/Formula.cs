using System.Collections.Generic;

using System;

using Jalrelix.Utility;

namespace Jalrelix.Logic
{
	/// <summary>
	/// An expression returns true or false.
	/// </summary>
	public abstract class Formula : ILISPSerializable
	{
		/// <summary>
		/// The visit method.
		/// </summary>
		/// <param name="formulaVisitor"></param>
		/// <returns></returns>
		public abstract T Visit<T>(FormulaVisitor<T> formulaVisitor);
		
		/// <summary>
		/// ILISPSerializable method.
		/// </summary>
		/// <param name="exprs"></param>
		public virtual void WriteMembers(List<LISPExpression> exprs)
		{
			// Only the type name is written; subclasses call this first and then append their own
			// members.
			LISPSerializer.WriteAtom(exprs, GetType().Name);
		}
		
		/// <summary>
		/// ILISPSerializable method.
		/// </summary>
		/// <param name="exprIterator"></param>
		public virtual void ReadMembers(IEnumerator<LISPExpression> exprIterator)
		{		
		}
		
		/// <summary>
		/// ILISPSerializable factory method.
		/// </summary>
		/// <param name="exprEnumerator"></param>
		/// <returns></returns>
		public static Formula Read(IEnumerator<LISPExpression> exprEnumerator)
		{
			// Consumes the type-name atom but builds nothing, so callers always get null back.
			LISPSerializer.ReadAtom(exprEnumerator);
			return null;
		}
		
		/// <summary>
		/// ToString method.
		/// </summary>
		/// <returns>String description.</returns>
		public override string ToString()
		{
			return LISPSerializer.ToString(this);
		}
	}
}

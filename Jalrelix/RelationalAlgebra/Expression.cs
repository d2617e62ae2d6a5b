/*
 * Base of the expression tree: each concrete node implements Visit by calling back the visitor
 * overload for its own type, and serialization writes the node's type name as a LISP atom.
 */
using System;
using Jalrelix.Utility;
using System.Collections.Generic;

namespace Jalrelix.RelationalAlgebra
{
	[Serializable()]
	public abstract class Expression : ILISPSerializable
	{
		public abstract T Visit<T>(ExpressionVisitor<T> expressionVisitor);

		public override string ToString()
		{
			return LISPSerializer.ToString(this);
		}

		public string ToLISPExpressionString()
		{
			return ToString();
		}

		public virtual void WriteMembers(List<LISPExpression> exprs)
		{
			LISPSerializer.WriteAtom(exprs, GetType().Name);
		}

		public virtual void ReadMembers(IEnumerator<LISPExpression> exprIterator)
		{
		}

		public static Expression Read(IEnumerator<LISPExpression> exprEnumerator)
		{
			LISPSerializer.ReadAtom(exprEnumerator);
			return null;
		}
	}

}

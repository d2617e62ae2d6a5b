/*
 * Exception raised when an expression visitor cannot handle a node, such as a SQL string.
 */
using System;
using Jalrelix.Utility;

namespace Jalrelix.RelationalAlgebra
{
	public class ExpressionException : ApplicationException
	{
		public ExpressionException(string message)
			: base(message)
		{ }
	}

}

/*
 * An ApplicationException subtype that carries only a message.
 */
using System;

namespace Jalrelix.SQLConversion
{
	public class SQLConversionException : ApplicationException
	{
		public SQLConversionException(string message)
			: base(message)
		{
		}
	}
}

/*
 * Defines a comparable, LISP-serializable word with base and display surface forms and a
 * punctuation flag.
 */
#region Using directives

using System;

using Jalrelix.Utility;

#endregion

namespace Jalrelix.Querying
{
	public interface IWord : IComparable, ILISPSerializableWithCreation, ILISPSerializable
	{
		#region Properties
	
		String BaseSurfaceForm { get; }
		String DisplaySurfaceForm { get; }
		bool IsPunctuation { get; }

		#endregion
	}
}

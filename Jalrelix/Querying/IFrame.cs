using System;
using System.Collections;
using System.Collections.Generic;

namespace Jalrelix.Querying
{
	/// <summary>
	/// Group of query words that can be enumerated and indexed, with one word marked as the head.
	/// </summary>
	public interface IFrame : IEnumerable<IWord>, IComparable
	{
		#region Properties

		int Count { get; }
		IWord this[int wordIndex] { get; }
		String SurfaceForm { get; }

		/**
		 * @return the index of the head of the frame.
		 */
		int HeadIndex { get; }

		String Category { get; }

		string SyntacticCategory { get; }

		#endregion
	}
}

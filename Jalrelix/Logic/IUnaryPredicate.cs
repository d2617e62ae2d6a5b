/*
 * A named unary predicate with its sequence of referent functions.
 */
using System.Collections.Generic;

namespace Jalrelix.Logic
{
	public interface IUnaryPredicate
	{
		string Name { get; }
		IEnumerable<ReferentFunction> ReferentFunctions { get; }
	}
}

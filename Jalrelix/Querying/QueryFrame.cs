using System;
using System.Collections.Generic;

using Jalrelix.Syntax;
using Jalrelix.Utility;
using Jalrelix.Reports;

namespace Jalrelix.Querying {
  /// <summary>
  /// Represents a replaceable syntactic frame within a query.
  /// Replaceable word represents:
  /// a complete determiner noun phrase, 
  /// a complete prepositional phrase, or
  /// a relative clause.
  /// Replaceable word may also represent an infix conjunction (e.g "and" in "L1 and L2")
  /// or "X that L" where L is item, identifier, any or a complete relative clause.
  /// </summary>
  public class QueryFrame : Frame, IQueryFrame {
	/// <summary>
	/// Where the frame sits in the query. It takes part in hashing and ordering, so frames with
	/// equal words at different places stay distinct.
	/// </summary>
	private int m_positionInQuery;

	internal QueryFrame(IEnumerable<IWord> words, int positionInQuery,
	    int headIndex, string category, string syntacticCategory) :
		base(words, headIndex, category, syntacticCategory) {
	  m_positionInQuery = positionInQuery;
	}
	
	public int PositionInQuery {
	  get { return m_positionInQuery; }
	}

	public override int GetHashCode() {
	  return base.GetHashCode() ^ m_positionInQuery.GetHashCode() ^ ObjectMethods.SafeHash(Category);
	}

	/// <summary>
	/// Position is compared only after all Frame fields tie. The second Category comparison can
	/// never decide the result, because the base comparison already covers Category.
	/// </summary>
	public override int CompareTo(object obj) {
	  int comparison = base.CompareTo(obj);
	  if (comparison != 0) return comparison;
	  QueryFrame other = obj as QueryFrame;
	  comparison = m_positionInQuery.CompareTo(other.m_positionInQuery);
	  if (comparison != 0) return comparison;
	  return ComparableMethods.SafeCompare(Category, other.Category);
	}
  }
}

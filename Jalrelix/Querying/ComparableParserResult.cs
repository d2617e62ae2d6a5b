/*
 * Wraps a ParserResult so that parse results can be ordered. CompareTo first uses the base
 * Comparable comparison, and only on a tie compares a rank built from the result's semantics. The
 * hash uses only the wrapped result.
 */
using System;
using System.Collections.Generic;

using Jalrelix.Parsing;
using Jalrelix.Syntax;
using Jalrelix.Logic;
using Jalrelix.Reports;
using Jalrelix.QuestionSemantics;
using Jalrelix.DomainModelling;
using Jalrelix.Utility;
using Jalrelix.QueryProcessing;

namespace Jalrelix.Querying {
  public class ComparableParserResult : Comparable {
	private ParserResult m_parserResult;

	public ComparableParserResult(ParserResult parserResult) {
	  m_parserResult = parserResult;
	}

	public ParserResult ParserResult {
	  get { return m_parserResult; }
	}

	/// <summary>
	/// Rebuilt on each access. The entity referents are sorted first and each is paired with the
	/// entity the query info gives it, so two results match only when the same referent-entity
	/// pairs come out in the same sorted order.
	/// </summary>
	private ComparableList<ComparablePair<Referent, Entity>> Rank {
	  get {
		QueryInfo queryInfo = new QueryInfo(m_parserResult.Object as Semantics);
		List<Referent> referents = new List<Referent>();
		referents.AddRange(queryInfo.EntityReferents());
		IEnumerable<Referent> referents1 = CollectionMethods.DefaultSort(referents);
		ComparableList<ComparablePair<Referent, Entity>> result = new ComparableList<ComparablePair<Referent, Entity>>();
		foreach (Referent referent in referents1) {
		  Entity entity = queryInfo.Entity(referent);
		  ComparablePair<Referent, Entity> referentEntity = new ComparablePair<Referent, Entity>(referent, entity);
		  result.Add(referentEntity);
		}
		return result;
	  }
	}

	public override int GetHashCode() {
	  return m_parserResult.GetHashCode();
	}

	public override int CompareTo(object obj) {
	  int comparison = base.CompareTo(obj);
	  if (comparison != 0) return comparison;
	  ComparableParserResult other = obj as ComparableParserResult;
	  return Rank.CompareTo(other.Rank);
	}
  }
}

/*
 * Holds one aggregation step over a source formula: the operator, an exists flag, the result
 * referent, the aggregated referent, the bound referents and a min/max rank pair, all fixed at
 * construction and exposed read-only. Visit hands the node to a FormulaVisitor through double
 * dispatch. FreeReferentsCollector treats the bound referents and the aggregated referent as
 * consumed by this node, and the result referent as introduced by it.
 */
using System.Collections.Generic;
using Jalrelix.Utility;

namespace Jalrelix.Logic
{
	public class AggregationFormula: Formula
	{
		AggregationEnum m_operator;
		bool m_exists;
		Referent m_aggregateReferent;
		Referent m_referent;
		List<Referent> m_boundReferents;
		int m_minRank;
		int m_maxRank;
		Formula m_source;
		
		public AggregationFormula(AggregationEnum op, bool exists, Referent aggregateReferent, Referent referent, IEnumerable<Referent> boundReferents, int minRank, int maxRank, Formula source)
		{
			m_operator = op;
			m_exists = exists;
			m_aggregateReferent = aggregateReferent;
			m_referent = referent;
			// The bound referents are copied into a new list, so later changes to the caller's
			// collection are not seen here; a null argument gives an empty list.
			m_boundReferents = new List<Referent>();
			if (boundReferents != null)
			{
				m_boundReferents.AddRange(boundReferents);
			}
			m_minRank = minRank;
			m_maxRank = maxRank;
			m_source = source;
		}

		public AggregationEnum Operator { get { return m_operator; } }
		public bool Exists { get { return m_exists; } }
		public Referent AggregateReferent { get { return m_aggregateReferent; } }
		public Referent Referent { get { return m_referent; } }
		public IEnumerable<Referent> BoundReferents { get { return m_boundReferents; } }
		public IEnumerable<Referent> BoundReferentsAndReferent { get { return CollectionMethods.Add(m_boundReferents, m_referent); } }
		public int MinRank { get { return m_minRank; } }
		public int MaxRank { get { return m_maxRank; } }
		public Formula Source { get { return m_source; } }
		
		public override T Visit<T>(FormulaVisitor<T> sourceVisitor)
		{
			// Double dispatch: the call picks the visitor's AggregationFormula overload.
			return sourceVisitor.Visit(this);
		}

		public override string ToString()
		{
			// The source formula is printed after a newline, and the whole text goes through
			// IndentNewLines.
			return ("aggregation " + m_operator + " exists: " + m_exists + " result:" + m_aggregateReferent + " agg:" + m_referent + " bound:" + m_boundReferents.ToString(" ") 
				+ " min: " + m_minRank + " max: " + m_maxRank + "\n" + m_source).IndentNewLines();
        }
	}
	
	public enum AggregationEnum {Sum, Avg, Min, Max, Default, None, Formula, Count, CountDistinct, GroupBy, Last}
}

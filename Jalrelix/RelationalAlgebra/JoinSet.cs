/*
 * Holds the known joins between row sets and builds a join tree linking a start row set to each
 * requested target, by breadth-first search over those joins. Filters that no join names are
 * stripped first, then targets are found in turn, each search resuming from every row set already
 * joined and carrying the join tree built so far. Returns that tree, the start itself when no
 * targets are given, or null when some target cannot be reached.
 */
using System;
using System.Collections.Generic;
using Jalrelix.Utility;

namespace Jalrelix.RelationalAlgebra
{
	[Serializable()]
	public class JoinSet
	{
		private List<Join> m_joins = new List<Join>();

		public JoinSet() { }

		public JoinSet(IEnumerable<Join> joins)
		{
			m_joins.AddRange(joins);
		}

		public void AddJoin(Join join)
		{
			m_joins.Add(join);
		}

		public RowSet FindShortestJoin(RowSet fromRowSet, params RowSet[] toRowSets)
		{
			return FindShortestJoin(fromRowSet, (IEnumerable<RowSet>)toRowSets);
		}

		public RowSet FindShortestJoin(RowSet filteredFromRowSet, IEnumerable<RowSet> filteredToRowSets)
		{
			RowSet fromRowSet = RemoveFilters(filteredFromRowSet);
			List<RowSet> toRowSets = new List<RowSet>();
			foreach (RowSet rowSet in filteredToRowSets)
			{
				toRowSets.Add(RemoveFilters(rowSet));
			}

			List<RowSetsJoinPair> rowSetsJoinPairs = new List<RowSetsJoinPair>();
			// The search starts with one pair whose head and join are both the start row set, so a
			// target equal to the start is found with no join added.
			rowSetsJoinPairs.Add(new RowSetsJoinPair(new RowSet[] { fromRowSet }, fromRowSet, fromRowSet));

			RowSetsJoinPair resultRowSetsJoinPair = rowSetsJoinPairs[0];
			foreach (RowSet toRowSet in toRowSets)
			{
				resultRowSetsJoinPair = FindShortestJoinFromSet(rowSetsJoinPairs, toRowSet);
				if (resultRowSetsJoinPair == null)
				{
					return null;
				}

				// Restarting from every row set already joined lets the next target attach to any
				// of them, not only to the last target.
				rowSetsJoinPairs = new List<RowSetsJoinPair>();
				foreach (RowSet rowSet in resultRowSetsJoinPair.RowSets)
				{
					rowSetsJoinPairs.Add(new RowSetsJoinPair(resultRowSetsJoinPair.RowSets, rowSet, resultRowSetsJoinPair.Join));
				}
			}
			return resultRowSetsJoinPair.Join;
		}

		/// <summary>
		/// Try to remove the filters to discover a candidate join
		/// </summary>
		private RowSet RemoveFilters(RowSet rowSet)
		{
			Filter f = rowSet as Filter;
			if (f == null)
			{
				return rowSet;
			}
			// A filter that a join names directly is kept, since joins compare row sets by
			// reference; otherwise one filter layer is removed and the check repeats on its
			// source.
			foreach (Join join in m_joins)
			{
				if (join.Left == f || join.Right == f)
				{
					return f;
				}
			}
			return RemoveFilters(f.Source);
		}

		private RowSetsJoinPair FindShortestJoinFromSet(List<RowSetsJoinPair> rowSetsJoinPairs, RowSet toRowSet)
		{
			// The first round checks every given pair, later rounds only the pairs just added; new
			// pairs are appended to rowSetsJoinPairs, so the caller's list grows too, and null
			// comes back once a round adds nothing.
			List<RowSetsJoinPair> toCheckRowSetsJoinPairs = rowSetsJoinPairs;
			List<RowSetsJoinPair> expandedRowSetsJoinPairs = null;
			do
			{
				RowSetsJoinPair rowSetsJoinPair = FindRowSetJoinPair(toCheckRowSetsJoinPairs, toRowSet);
				if (rowSetsJoinPair != null)
				{
					return rowSetsJoinPair;
				}
				expandedRowSetsJoinPairs = ExpandRowSetsJoinPairs(rowSetsJoinPairs, toCheckRowSetsJoinPairs);
				rowSetsJoinPairs.AddRange(expandedRowSetsJoinPairs);
				toCheckRowSetsJoinPairs = expandedRowSetsJoinPairs;
			} while (expandedRowSetsJoinPairs.Count > 0);

			return null;
		}

		private List<RowSetsJoinPair> ExpandRowSetsJoinPairs(List<RowSetsJoinPair> rowSetsJoinPairs, List<RowSetsJoinPair> toCheckRowSetsJoinPairs)
		{
			List<RowSetsJoinPair> result = new List<RowSetsJoinPair>();
			// A join whose Left is the head extends the path to its Right, nesting the path's join
			// as the new left side; the mirror case keeps it on the right. Example: with joins A–B
			// and B–C, searching from A to C gives Join(Join(A, B), C) after two rounds.
			foreach (RowSetsJoinPair rowSetsJoinPair in toCheckRowSetsJoinPairs)
			{
				foreach (Join join in m_joins)
				{
					// Create new joins if they don't already exist in the joins list
					if (join.Left == rowSetsJoinPair.HeadRowSet && FindRowSetJoinPair(rowSetsJoinPairs, join.Right) == null)
					{
						List<RowSet> rowSetList = new List<RowSet>();
						rowSetList.AddRange(rowSetsJoinPair.RowSets);
						rowSetList.Add(join.Right);
						result.Add(
							new RowSetsJoinPair(
								rowSetList,
								join.Right,
								new Join(rowSetsJoinPair.Join, join.Right, join.JoinType, join.Expression)));
					}
					if (join.Right == rowSetsJoinPair.HeadRowSet && FindRowSetJoinPair(rowSetsJoinPairs, join.Left) == null)
					{
						List<RowSet> rowSetList = new List<RowSet>();
						rowSetList.AddRange(rowSetsJoinPair.RowSets);
						rowSetList.Add(join.Left);
						result.Add(
							new RowSetsJoinPair(
								rowSetList,
								join.Left,
								new Join(join.Left, rowSetsJoinPair.Join, join.JoinType, join.Expression)));
					}
				}
			}
			return result;
		}

		private RowSetsJoinPair FindRowSetJoinPair(List<RowSetsJoinPair> rowSetsJoinPairs, RowSet rowSet)
		{
			foreach (RowSetsJoinPair rowSetsJoinPair in rowSetsJoinPairs)
			{
				if (rowSetsJoinPair.HeadRowSet == rowSet)
				{
					return rowSetsJoinPair;
				} 
			}
			return null;
		}

		/// <summary>
		/// Pairs a search head with the row sets on its path and the join tree connecting them.
		/// </summary>
		private class RowSetsJoinPair
		{
			private RowSet m_headRowSet;
			private RowSet m_join;
			private List<RowSet> m_rowSets = new List<RowSet>();

			public RowSetsJoinPair(IEnumerable<RowSet> rowSets, RowSet headRowSet, RowSet join)
			{
				m_rowSets.AddRange(rowSets);
				m_headRowSet = headRowSet;
				m_join = join;
			}

			public RowSet HeadRowSet
			{
				get { return m_headRowSet; }
			}

			public IList<RowSet> RowSets
			{
				get { return m_rowSets; }
			}

			public RowSet Join
			{
				get { return m_join; }
			}

			public override string ToString()
			{
				return CollectionMethods.ToString<RowSet>(m_rowSets) + " / " + m_join.ToString();
			}
		}
	}
}

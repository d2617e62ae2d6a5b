/*
 * Holds one candidate edit to a query: a replacement frame placed at a position, or no frame for a
 * deletion, together with the words kept before and after it. The constructor copies the word
 * lists, joins before, replacement and after into the full new query, and counts the trailing
 * words that the new query shares with the original. The Adjusted properties use that count and
 * NewEditPosition to cut the original and new word lists into display pieces. CompareTo orders
 * edits by the base comparison, then by the modified text, then by replacement length, and
 * RemoveDuplicates uses that order to drop repeats.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Text;

using Jalrelix.Utility;

#endregion


namespace Jalrelix.Querying
{
	public class QueryModification : Comparable
	{
		#region Attributes

		/// <summary>
		/// Not checked for null here, so NewEditPosition and RemoveUselessEndingsFromModifcation
		/// depend on it being set.
		/// </summary>
		private QueryConfig m_queryConfig;
		private List<IWord> m_originalWords = new List<IWord>();
		private int m_replacementPosition;
		private int m_numberOfWordsReplaced;
		private IFrame m_replacement;
		/// <summary>
		/// The number of trailing words shared by the original words and the after-replacement
		/// words, compared by BaseSurfaceForm.
		/// </summary>
		private int m_numberOfUnchangedWords;
		
		private List<IWord> m_beforeReplacement = new List<IWord>();
		private List<IWord> m_afterReplacement = new List<IWord>();
		/// <summary>
		/// The whole modified query, built once in the constructor: before words, then replacement
		/// words, then after words.
		/// </summary>
		private List<IWord> m_allNewWords = new List<IWord>();

		#endregion

		#region Methods

		/// <summary>
		/// Keeps the first edit of each run of equal modified texts in sorted order, so equal texts
		/// are merged only when the sort puts them next to each other.
		/// </summary>
		public static IEnumerable<QueryModification>
			RemoveDuplicates(IEnumerable<QueryModification> queryModifications, string currentBaseSurfaceForm)
		{
			List<QueryModification> sortedMods = new List<QueryModification>();
			sortedMods.AddRange(CollectionMethods.DefaultSort(queryModifications));

			List<QueryModification> retVal = new List<QueryModification>();
			for (int i = 0; i < sortedMods.Count; i++)
			{
				// Drops edits whose result is the same text as the current query.
				if ( ! sortedMods[i].ModifiedQuerySurfaceForm.Equals(currentBaseSurfaceForm))
				{
					// Only the last kept edit is checked, which works because the list is sorted.
					if (retVal.Count <= 0
						|| ! sortedMods[i].ModifiedQuerySurfaceForm.Equals(
							        retVal[retVal.Count-1].ModifiedQuerySurfaceForm))
					{
						retVal.Add(sortedMods[i]);
					}
				}
			}
			return retVal;
		}

		/// <summary>
		/// Null word lists are treated as empty, and a null replacement marks a deletion.
		/// </summary>
		public QueryModification(QueryConfig queryConfig,
			IEnumerable<IWord> originalWords,
			int replacementPosition,
			int numberOfWordsReplaced,
			IFrame replacement,
			IEnumerable<IWord> beforeReplacement,
			IEnumerable<IWord> afterReplacement)
		{
			m_queryConfig = queryConfig;
			if (originalWords != null)
			{
				m_originalWords.AddRange(originalWords);
			}
			m_replacementPosition = replacementPosition;
			m_numberOfWordsReplaced = numberOfWordsReplaced;
			m_replacement = replacement;
			if (beforeReplacement != null)
			{
				m_beforeReplacement.AddRange(beforeReplacement);
			}
			if (afterReplacement != null)
			{
				m_afterReplacement.AddRange(afterReplacement);
			}

			m_allNewWords.AddRange(m_beforeReplacement);
			if (m_replacement != null)
			{
				m_allNewWords.AddRange(m_replacement);
			}
			m_allNewWords.AddRange(m_afterReplacement);

			// Walks both lists backwards from their ends until a mismatch or until either list
			// runs out; original "the big red car" with after "red car" gives 2.
			int originalWordsIndex = m_originalWords.Count - 1;
			int afterReplacementIndex = m_afterReplacement.Count - 1;
			while (originalWordsIndex >= 0
				&& afterReplacementIndex >= 0
				&& m_originalWords[originalWordsIndex].BaseSurfaceForm.Equals(
					m_afterReplacement[afterReplacementIndex].BaseSurfaceForm))
			{
				originalWordsIndex--;
				afterReplacementIndex--;
				m_numberOfUnchangedWords++;
			}
		}

		#endregion

		#region Properties

		#region Properties for the conventional modification

		/// <summary>
		/// True if the modification inserts into the original text. False if the modification replaces existing text.
		/// </summary>
		public bool IsInsertion
		{
			get
			{
				// The edit is an insertion when it replaces zero words.
				return m_numberOfWordsReplaced == 0;
			}
		}

		public int ReplacementPosition
		{
			get
			{
				return m_replacementPosition;
			}
		}

		public int NumberOfWordsReplaced
		{
			get
			{
				return m_numberOfWordsReplaced;
			}
		}

		public IFrame Replacement
		{
			get
			{
				return m_replacement;
			}
		}

		public IEnumerable<IWord> BeforeReplacement
		{
			get
			{
				return m_beforeReplacement;
			}
		}

		public IEnumerable<IWord> AfterReplacement
		{
			get
			{
				return m_afterReplacement;
			}
		}

		public string ModifiedQuerySurfaceForm
		{
			get
			{
				// Base forms are joined with single spaces, and Trim removes the trailing space.
				StringBuilder retVal = new StringBuilder();
				if (m_beforeReplacement != null)
				{
					foreach (IWord word in m_beforeReplacement)
					{
						retVal.Append(word.BaseSurfaceForm);
						retVal.Append(" ");
					}
				}
				if (m_replacement != null)
				{
					foreach (IWord word in m_replacement)
					{
						retVal.Append(word.BaseSurfaceForm);
						retVal.Append(" ");
					}
				}
				if (m_afterReplacement != null)
				{
					foreach (IWord word in m_afterReplacement)
					{
						retVal.Append(word.BaseSurfaceForm);
						retVal.Append(" ");
					}
				}
				return retVal.ToString().Trim();
			}
		}

		#endregion
	
		#region Merged Properties

		/// <summary>
		/// Gives the position of the first element of the replacement that is different to the query.
		/// </summary>
		public int NewEditPosition
		{
			get
			{
				if (m_replacement == null || m_replacement.Count == 0)
				{
					return m_replacementPosition;
				}
				// Points just past the frame's head; with position 3 and HeadIndex 1 this gives 5,
				// or 6 if word 2 of the frame is an aggregator.
				int retVal = m_replacementPosition + m_replacement.HeadIndex + 1;

				// if the element following the replaced element is an aggregator and should be replaced too,
				// we have to adjust the position to include it.
				if (m_replacement.HeadIndex + 1 < m_replacement.Count
					&& m_queryConfig.IsAggregator(m_replacement[m_replacement.HeadIndex + 1]))
				{
					retVal++;
				}

				return retVal;
			}
		}

		public string AdjustedReplacementBeforeNewEditPositionSurfaceForm
		{
			get
			{
				if (m_replacement == null)
				{
					return "<deletion>";
				}
				// Takes the new words from the start of the replacement up to NewEditPosition;
				// with 3 before words and NewEditPosition 6 it shows words 3 to 5.
				return
					Frame.WordsToDisplaySurfaceForm(CollectionMethods.SubList(m_allNewWords, m_beforeReplacement.Count, NewEditPosition - m_beforeReplacement.Count));
			}
		}

		public string AdjustedReplacementAfterNewEditPositionSurfaceForm
		{
			get
			{
				// Takes the new words from NewEditPosition up to the unchanged tail; with 9 new
				// words, 2 unchanged and NewEditPosition 6 it shows word 6 only.
				return
					Frame.WordsToDisplaySurfaceForm(CollectionMethods.SubList(m_allNewWords, NewEditPosition, m_allNewWords.Count - m_numberOfUnchangedWords - NewEditPosition));
			}
		}

		public string AdjustedWholeReplacementSurfaceForm
		{
			get
			{
				string firstPart = AdjustedReplacementBeforeNewEditPositionSurfaceForm;
				string lastPart = AdjustedReplacementAfterNewEditPositionSurfaceForm;
				string space = " ";
				// Leaves out the space when either part is empty, so no space is left at either
				// end.
				if (firstPart.Length == 0 || lastPart.Length == 0) { space = ""; }
				return firstPart + space + lastPart;
			}
		}


		public string RemoveUselessEndingsFromModifcation(string replacementSurfaceForm)
		{
			return m_queryConfig.RemoveUselessEnding(replacementSurfaceForm);
		}

		#endregion

		public string AdjustedQueryBeforeReplacementSurfaceForm
		{
			get
			{
				return Frame.WordsToDisplaySurfaceForm(m_beforeReplacement);
			}
		}

		public string AdjustedQueryReplacementSurfaceForm
		{
			get
			{
				// Takes the original words between the kept prefix and the unchanged tail; with 8
				// original words, 3 before and 2 unchanged it shows words 3 to 5.
				return
					Frame.WordsToDisplaySurfaceForm(CollectionMethods.SubList(m_originalWords, m_beforeReplacement.Count,
						m_originalWords.Count - m_numberOfUnchangedWords - m_beforeReplacement.Count));
			}
		}

		public string AdjustedQueryAfterReplacementSurfaceForm
		{
			get
			{
				// Takes the last m_numberOfUnchangedWords original words.
				return
					Frame.WordsToDisplaySurfaceForm(CollectionMethods.SubList(m_originalWords,
						m_originalWords.Count - m_numberOfUnchangedWords, m_numberOfUnchangedWords));
			}
		}

		#endregion

		public override string ToString()
		{
			if (m_replacement == null) { return "<deletion>"; }
			// The " | " marks where NewEditPosition splits the replacement, and the config then
			// strips endings from the joined text.
			return RemoveUselessEndingsFromModifcation(AdjustedReplacementBeforeNewEditPositionSurfaceForm
				+ " | " + AdjustedReplacementAfterNewEditPositionSurfaceForm);
		}

		public override int CompareTo(object obj)
		{
			int retVal = base.CompareTo(obj);
			if (retVal != 0) {return retVal;}

			QueryModification other = obj as QueryModification;

			retVal = ModifiedQuerySurfaceForm.CompareTo(other.ModifiedQuerySurfaceForm);
			if (retVal != 0) { return retVal; }

			// A missing replacement counts as zero words, so a deletion sorts before a replacement
			// that has the same modified text.
			int thisReplacementCount = 0;
			if (m_replacement != null) { thisReplacementCount = m_replacement.Count;}
			int otherReplacementCount = 0;
			if (other.m_replacement != null) { otherReplacementCount = other.m_replacement.Count; }

			return thisReplacementCount.CompareTo(otherReplacementCount);
		}
	}
}

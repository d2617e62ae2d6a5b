/*
 * A Frame is a comparable list of words plus a head index, a category and a syntactic category. It
 * renders its words as display text and builds new frames with one word added at either end,
 * leaving the original unchanged. It writes and reads its three fields and then its words through
 * LISP expressions in one fixed order. Ordering and hashing combine the word list with the three
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Jalrelix.Utility;
using Jalrelix.Syntax;

namespace Jalrelix.Querying {
  [Serializable]
  public class Frame : ComparableList<IWord>, IFrame, ILISPSerializableWithCreation {
	private int m_headIndex;
	private string m_category;
	private string m_syntacticCategory;

	public int HeadIndex {
	  get { return m_headIndex; }
	  set { m_headIndex = value; }
	}

	public string Category {
	  get { return m_category; }
	  set { m_category = value; }
	}

	public string SyntacticCategory {
	  get { return m_syntacticCategory; }
	}

	/// <summary>
	/// Leaves the list empty, the head index at 0 and both categories null until ReadMembers fills
	/// them.
	/// </summary>
	internal Frame() { }

	public Frame(IEnumerable<IWord> words, int headIndex, string category, string syntacticCategory) {
	  // A null word sequence gives an empty frame rather than an error.
	  if (words != null) AddRange(words);
	  m_headIndex = headIndex;
	  m_category = category;
	  m_syntacticCategory = syntacticCategory;
	}

	public string SurfaceForm {
	  get { return WordsToDisplaySurfaceForm(this); }
	}

	/// <summary>
	/// Both slice helpers take words with CollectionMethods.SubList from index 0 or from position,
	/// and render them with the same spacing rule as SurfaceForm.
	/// </summary>
	protected string SurfaceFormBeforePosition(int position) {
	  return WordsToDisplaySurfaceForm(CollectionMethods.SubList(this, 0, position));
	}

	protected string SurfaceFormAfterPosition(int position) {
	  return WordsToDisplaySurfaceForm(CollectionMethods.SubList(this, position));
	}

	/// <summary>
	/// Puts one space before each word except the first and any punctuation. For example, "show",
	/// "items" and "." become "show items.". Every element must be a Word, or the cast throws.
	/// </summary>
	public static string WordsToDisplaySurfaceForm(IEnumerable<IWord> words) {
	  StringBuilder sb = new StringBuilder();
	  bool isFirst = true;
	  foreach (IWord word0 in words) {
		Word word = (Word)word0;
		if (!isFirst && !word.IsPunctuation) sb.Append(' ');
		sb.Append(word.DisplaySurfaceForm);
		isFirst = false;
	  }
	  return sb.ToString();
	}

	/// <summary>
	/// The head keeps its index because the new word goes after every existing word.
	/// </summary>
	public Frame AppendWord(IWord word) {
	  List<IWord> newWords = new List<IWord>();
	  newWords.AddRange(this);
	  newWords.Add(word);
	  return new Frame(newWords, m_headIndex, m_category, m_syntacticCategory);
	}

	public Frame PrependWord(IWord word) {
	  List<IWord> newWords = new List<IWord>();
	  newWords.Add(word);
	  newWords.AddRange(this);
	  // Prepending moves every existing word, the head included, one place right, so a head at
	  // index 2 becomes 3.
	  return new Frame(newWords, m_headIndex + 1, m_category, m_syntacticCategory);
	}
	// ********************************************************************
	// ILISPSerializable interface
	// ********************************************************************
	public virtual void WriteMembers(List<LISPExpression> exprs) {
	  // The order int, string, string, then words must match ReadMembers exactly, or fields would
	  // be read from the wrong expressions.
	  LISPSerializer.WriteInt(exprs, m_headIndex);
	  LISPSerializer.WriteString(exprs, m_category);
	  LISPSerializer.WriteString(exprs, m_syntacticCategory);
	  PrototypeLISPSerializer<IWord> valueSerializer = new PrototypeLISPSerializer<IWord>(null);
	  LISPSerializer.WriteCollection(exprs, this, valueSerializer);
	}

	public virtual void ReadMembers(IEnumerator<LISPExpression> exprEnumerator) {
	  m_headIndex = LISPSerializer.ReadInt(exprEnumerator);
	  m_category = LISPSerializer.ReadString(exprEnumerator);
	  m_syntacticCategory = LISPSerializer.ReadString(exprEnumerator);
	  PrototypeLISPSerializer<IWord> valueSerializer = new PrototypeLISPSerializer<IWord>(new Word());
	  LISPSerializer.ReadCollection(exprEnumerator, this, valueSerializer);
	}

	public virtual ILISPSerializableWithCreation Create() {
	  // Always throws, so a Frame must be constructed by its caller before ReadMembers is used.
	  throw new ApplicationException("Should not be called.");
	}

	/// <summary>
	/// SafeHash is used for the two strings because either may be null.
	/// </summary>
	public override int GetHashCode() {
	  return base.GetHashCode() ^ m_headIndex.GetHashCode() ^ ObjectMethods.SafeHash(m_category)
		^ ObjectMethods.SafeHash(m_syntacticCategory);
	}

	public override string ToString() {
	  return SurfaceForm;
	}

	/// <summary>
	/// Compares the word lists first, then head index, category and syntactic category. Null
	/// strings are compared through SafeCompare.
	/// </summary>
	public override int CompareTo(object obj) {
	  int comparison = base.CompareTo(obj);
	  if (comparison != 0) return comparison;
	  Frame other = obj as Frame;
	  comparison = m_headIndex.CompareTo(other.m_headIndex);
	  if (comparison != 0) return comparison;
	  comparison = ComparableMethods.SafeCompare(m_category, other.m_category);
	  if (comparison != 0) return comparison;
	  return ComparableMethods.SafeCompare(m_syntacticCategory, other.m_syntacticCategory);
	}
  }
}

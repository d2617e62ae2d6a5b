/*
 * Keeps a natural-language query as a list of words that is reparsed after every change, and works
 * out the edits that keep it parseable. Words are parsed one step at a time through a chain of
 * ParserStateAndReplacedWord nodes. A syntax-only parser gives quick completeness checks, and a
 * semantics parser gives the best valid result, which supplies each word's entity, part of speech
 * and default parameters. CreateQueryFrames walks that parse tree to record query frames, the
 * spans that Modifications turns into deletions, replacements and insertions at EditPosition.
 * ApplyModification installs a chosen edit and moves EditPosition on. ReadMembers must run on an
 * object made by Create, so that the non-serialized parsers and config are present.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Jalrelix.DomainModelling;
using Jalrelix.GrammarGeneration;
using Jalrelix.Logic;
using Jalrelix.LogicProcessing;
using Jalrelix.Parsing;
using Jalrelix.QuestionSemantics;
using Jalrelix.QueryProcessing;
using Jalrelix.Reasoning;
using Jalrelix.Syntax;
using Jalrelix.Utility;
using Jalrelix.Reports;

namespace Jalrelix.Querying
{
    /// <summary>
    /// A query that can be modified (using <see cref="QueryModification"/>), and each
    /// modification will cause the query to be reparsed. Only queries that parse successfully
    /// under the <see cref="NLIGrammar"/> using the <see cref="Parser"/> are considered valid.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <see cref="ReparsingQuery"/> is the basis for query modifications in Jalrelix. The
    /// only way of actually changing the contents of a query is through 
    /// <see cref="QueryModification"/> objects. All other methods except the getters
    /// are either <see langword="private"/> or <see langword="internal"/> to make
    /// sure that the query is always syntactically valid.
    /// </para>
    /// <para>
    /// A <see cref="ReparsingQuery"/> always has a <see cref="Semantics"/>, which can be
    /// used for query processing and in the Question Management System.
    /// </para>
    /// </remarks>
    [Serializable]
    public class ReparsingQuery : Frame
    {
        /// <summary>
        /// Produces semantic results; the best one that QueryConfig accepts fixes each word's
        /// entity, part of speech and default parameters. Fields marked NonSerialized are skipped
        /// by .NET binary serialization, so Create copies them into new instances.
        /// </summary>
        [NonSerialized]
        private Parser m_semanticsParser;

        /// <summary>
        /// Made from the semantics parser by CreateNoSemanticsParser. Used where only grammatical
        /// completeness or follow tokens matter, so a cheap check can reject a candidate before a
        /// semantic parse is run.
        /// </summary>
        [NonSerialized]
        private Parser m_syntacticParser;

        /// <summary>
        /// Expands a grammar nonterminal into concrete example word sequences, which become
        /// insertion and replacement suggestions.
        /// </summary>
        [NonSerialized]
        private NLIGrammar m_grammarExample;

        /// <summary>
        /// Decides which categories form query frames and which edits and semantics are valid.
        /// SetExcludeEntitiesAndRelations replaces it rather than changing it in place.
        /// </summary>
        [NonSerialized]
        private QueryConfig m_queryConfig;
        #region Query Frames

        /// <summary>
        /// Spans of the current words that can be deleted or replaced as a unit. CreateQueryFrames
        /// rebuilds this set from scratch on each run, together with the word list, so positions in
        /// it refer to the current words.
        /// </summary>
        [NonSerialized]
        private Set<IQueryFrame> m_queryFrames;

        /// <summary>
        /// Index of the word being edited. Count is also reached by
        /// MoveEditPositionToNonEmptyQueryMods and accepted by InsertionsAt, meaning the slot after
        /// the last word, where insertions append.
        /// </summary>
        private int m_editPosition = 0;

        /// <summary>
        /// Persisted by WriteMembers and restored by ReadMembers, unlike the non-serialized fields
        /// above.
        /// </summary>
        private List<string> m_selectedSimpleAnswerMeasureNames = new List<string>();

        #endregion Query Frames

        /// <summary>
        /// Creates a new <see cref="ReparsingQuery"/> with the specified <see cref="Parser"/>,
        /// <see cref="NLIGrammar"/> and <see cref="QueryConfig"/>, and the query words.
        /// </summary>
        /// <param name="parser">The semantics parser used to analyze the surface forms of the query.</param>
        /// <param name="grammarExample">An instance of the NLIGrammar of the semantics parser, used
        /// to generate modified queries.</param>
        /// <param name="queryConfig">The config specifying details of the query language.</param>
        /// <param name="initialSurfaceForms">The initial words of the query. This list cannot be empty
        /// and the query with these words must be syntactically correct, or an 
        /// <see cref="System.ArgumentException"/> will be thrown.</param>
        public ReparsingQuery(Parser parser, NLIGrammar grammarExample, QueryConfig queryConfig, IEnumerable<string> initialSurfaceForms)
        {
            // Both parsers and the config must be assigned before SurfaceFormsToWords and
            // SetWords, which read the grammar, parse, and check validity through them.
            m_semanticsParser = parser;
            m_syntacticParser = parser.CreateNoSemanticsParser();
            m_grammarExample = grammarExample;
            m_queryConfig = queryConfig;

            // Throws ArgumentException for any string that is not exactly the surface form of a
            // grammar terminal.
            List<IWord> fSurfaceFormsToWords = SurfaceFormsToWords(initialSurfaceForms);

            // No word is replaceable here, so the query must parse exactly as given; a syntax
            // error raises ArgumentException naming the word near it.
            SetWords(fSurfaceFormsToWords, false);

            // Checked on the full Semantics, which also carries the per-word filter, selection and
            // parameter facts added on top of the parse.
            if (!m_queryConfig.IsSemanticsValid(Semantics))
            {
                throw new ArgumentException("Query does not have valid semantics",
                    "initialSurfaceForms");
            }
        }

        /// <summary>
        /// Used only by Create; leaves the parsers, grammar, config and frames null until Create
        /// copies them in.
        /// </summary>
        private ReparsingQuery()
        {
        }

        /// <summary>
        /// The <see cref="QueryConfig"/>.
        /// </summary>
        public QueryConfig QueryConfig
        {
            get { return m_queryConfig; }
        }

        /// <summary>
        /// Sets the domain entities and relations that are not understood by the parser, and thus
        /// need to be filtered out from query example suggestions and query modifications.
        /// </summary>
        /// <param name="entities">Entities that are unknown.</param>
        /// <param name="relations">Relations that are unknown.</param>
        public void SetExcludeEntitiesAndRelations(IEnumerable<Entity> entities, IEnumerable<Relation> relations)
        {
            // QueryConfig returns a new config instead of changing itself. Query frames already
            // built are not recomputed, so the exclusion only affects lists computed afterwards,
            // such as Modifications.
            m_queryConfig = 
                m_queryConfig.SetExcludeEntitiesAndRelations(entities, relations);
        }

        /// <summary>
        /// The title used for a report generated from this query.
        /// </summary>
        public string ReportTitle
        {
            get
            {
                // Strips the placeholder prompts that the grammar keeps in the surface form, so
                // the title reads as the query without them.
                GrammarConfig grammarConfig = m_queryConfig.GrammarConfig;

                String result = SurfaceForm;

                // The conjoined form And plus Choose is removed before the bare Choose prompt; in
                // the reverse order the bare removal would leave the conjunction stranded in the
                // title.
                foreach (string category in grammarConfig.ListElementCategories)
                {
                    result = result.Replace(grammarConfig.And(category) + " " + grammarConfig.Choose(category), "");
                    result = result.Replace(grammarConfig.Choose(category), "");
                }
                // The group-by and time-limit prompts are removed only together with their leading
                // keyword.
                result = result.Replace(grammarConfig.Per + " " + grammarConfig.ChooseGroupBy, "");
                result = result.Replace(grammarConfig.LimitTo + " " + grammarConfig.ChooseTimeLimitTo, "");
                // Cutting out phrases leaves double spaces behind; these collapse to single spaces
                // and the ends are trimmed.
                return result.Replace("  ", " ").Trim();
            }
        }

        /// <summary>
        /// The position of the word that is currently being edited.
        /// </summary>
        public int EditPosition
        {
            get { return m_editPosition; }
            set { m_editPosition = value; }
        }

        /// <summary>
        /// The word that is currently being edited. This word might be empty.
        /// </summary>
        public Word EditWord
        {
            // Indexes the inherited word list directly, so the cast assumes the stored word is a
            // Word.
            get { return (Word)this[m_editPosition]; }
        }

        /// <summary>
        /// The word before the word that is currently being edited
        /// </summary>
        public Word OneBeforeEditWord
        {
            // Reads the word at EditPosition - 1, so EditPosition must be at least 1.
            get { return (Word)this[m_editPosition - 1]; }
        }


        /// <summary>
        /// The query surface form before the word that is currently being edited.
        /// </summary>
        public string SurfaceFormBeforeEditPosition
        {
            get { return SurfaceFormBeforePosition(m_editPosition); }
        }

        /// <summary>
        /// The query surface form after the word that is currently being edited.
        /// </summary>
        public string SurfaceFormAfterEditPosition
        {
            get { return SurfaceFormAfterPosition(m_editPosition); }
        }

        /// <summary>
        /// Moves the <see cref="EditPosition"/> to the next word in the query
        /// for which there's at least one nonempty <see cref="QueryModification"/>.
        /// </summary>
        public void MoveEditPositionToNonEmptyQueryMods()
        {
            // Each pass recomputes Modifications, which parses every candidate, so moving across
            // many words is costly. The loop ends at Count at the latest, the slot after the last
            // word.
            while (m_editPosition < Count)
            {
                bool nonEmptyModifications = false;
                foreach (QueryModification queryModification in Modifications())
                {
                    // A modification that leaves the surface form unchanged counts as empty.
                    if (!queryModification.ModifiedQuerySurfaceForm.Equals(SurfaceForm))
                    {
                        nonEmptyModifications = true;
                        break;
                    }
                }

                // Stops at the first position that has a real edit, or whose previous word has
                // default query parameters or can be filtered, so the user can be asked about that
                // word; otherwise moves one word on.
                if (nonEmptyModifications)
                {
                    break;
                }
                else if ((m_editPosition > 0) && WordAt(m_editPosition - 1).HasDefaultQueryParameters)
                {
                    break;
                }
                else if ((m_editPosition > 0) && WordAt(m_editPosition - 1).CanBeFiltered)
                {
                    break;
                }
                else
                {
                    m_editPosition++;
                }
            }
        }


        /// <summary>
        /// <see langword="true"/> if the user should explicitly choose, using the query example
        /// plan user interface, which instance of an entity the user wants to learn about.
        /// </summary>
        public bool ShouldUserSelectInstance
        {
            get
            {
                // Position 0 has no previous word, so no instance question applies.
                if (m_editPosition == 0)
                {
                    return false;
                }

                Word wordBeforeEditPosition = this[m_editPosition - 1] as Word;

                if (!wordBeforeEditPosition.CanBeFiltered)
                {
                    return false;
                }
                // Once the previous word has selections, the user has already picked an instance.
                if (!CollectionMethods.IsEmptyOrNull(wordBeforeEditPosition.Selections))
                {
                    return false;
                }

                // Only a frame of category NParticular that starts exactly at the previous word
                // makes the choice required. Example: EditPosition 3, a filterable word at 2 with
                // no selections and an NParticular frame at 2 give true.
                foreach (IQueryFrame queryFrame in m_queryFrames)
                {
                    if (queryFrame.PositionInQuery == m_editPosition - 1 &&
                        queryFrame.SyntacticCategory == "NParticular")
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// <see langword="true"/> if the user can choose a filter on the
        /// current word, but should not do this, since the word could point
        /// out a specific person in the question.
        /// </summary>
        public bool CanUserSetInstanceFilter
        {
            get
            {
                // Same start checks as ShouldUserSelectInstance: there must be a previous word,
                // and it must be filterable.
                if (m_editPosition == 0)
                {
                    return false;
                }
                Word wordBeforeEditPosition = this[m_editPosition - 1] as Word;
                if (!wordBeforeEditPosition.CanBeFiltered)
                {
                    return false;
                }

                // Filtering is refused only when an NParticular frame starts at the previous word
                // and that word already has selections; any other filterable previous word allows
                // it.
                foreach (IQueryFrame queryFrame in m_queryFrames)
                {
                    if (queryFrame.PositionInQuery == m_editPosition - 1 &&
                        queryFrame.SyntacticCategory == "NParticular" &&
                        !CollectionMethods.IsEmpty(wordBeforeEditPosition.Selections))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// <see langword="true"/> if parameter values should be defined
        /// for the word before the current position.
        /// </summary>
        public bool ShouldUserSelectParameters
        {
            get
            {
                if (m_editPosition == 0)
                {
                    return false;
                }

                Word wordBeforeEditPosition = this[m_editPosition - 1] as Word;
                // A word without query parameters needs no input.
                if (CollectionMethods.IsEmptyOrNull(wordBeforeEditPosition.QueryParameters))
                {
                    return false;
                }

                // A single parameter that has a value counts as already set, so the result is true
                // only when every parameter value is still null.
                foreach (QueryParameter queryParameter in wordBeforeEditPosition.QueryParameters)
                {
                    if (queryParameter.Value != null)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// the word at a specific position of this query
        /// </summary>
        private Word WordAt(int pos)
        {
            // Private form of the indexer with the cast to Word.
            return (Word)this[pos];
        }

        /// <summary>
        /// Modifies this query according to the <see cref="QueryModification"/> object.
        /// </summary>
        /// <param name="queryModification">The query modification.</param>
        /// <exception cref="System.ArgumentNullException">If the query modification is
        /// <see langword="null"/>.</exception>
        public void ApplyModification(QueryModification queryModification)
        {
            if (queryModification == null)
            {
                throw new ArgumentNullException("queryModification");
            }


            // Rebuilds the whole word list from the modification's three parts. These words
            // already carry the entities and parameters computed when the modification was built,
            // so they are installed without replacement and without another semantic check.
            List<IWord> fSurfaceFormsToWords = new List<IWord>();
            fSurfaceFormsToWords.AddRange(queryModification.BeforeReplacement);
            if (queryModification.Replacement != null)
            {
                fSurfaceFormsToWords.AddRange((IEnumerable<IWord>)queryModification.Replacement);
            }
            fSurfaceFormsToWords.AddRange(queryModification.AfterReplacement);

            // Also clears and refills the inherited word list, so the frames match the new words.
            CreateQueryFrames(fSurfaceFormsToWords);

            // The new position comes from the modification and is then moved past positions that
            // offer nothing.
            m_editPosition = queryModification.NewEditPosition;
            MoveEditPositionToNonEmptyQueryMods();

        }

        /// <summary>
        /// Returns the <see cref="QueryModification"/> objects that can be applied to the
        /// query <see cref="EditPosition"/>.
        /// </summary>
        /// <returns>The set of <see cref="QueryModification"/> objects.</returns>
        public IEnumerable<QueryModification> Modifications()
        {

            // Only frames that start at EditPosition yield deletions and replacements; insertions
            // go into the gap just before the word at EditPosition.
            List<QueryModification> result = new List<QueryModification>();

            foreach (IQueryFrame queryFrame in m_queryFrames)
            {
                if (queryFrame.PositionInQuery == m_editPosition)
                {
                    result.AddRange(Deletions(queryFrame));
                    result.AddRange(Replacements(queryFrame));
                }
            }
            result.AddRange(InsertionsAt(m_editPosition));
            // Different routes can yield the same edit, such as a replacement that equals an
            // insertion; RemoveDuplicates filters them against the current base surface form.
            return QueryModification.RemoveDuplicates(result, BaseSurfaceForm());
        }


        /// <summary>
        /// Joins the base surface forms with single spaces; the trailing space is trimmed.
        /// </summary>
        private string BaseSurfaceForm()
        {
            StringBuilder result = new StringBuilder();
            foreach (IWord aWord in this)
            {
                result.Append(aWord.BaseSurfaceForm);
                result.Append(" ");
            }
            return result.ToString().Trim();
        }


        /// <summary>
        /// Tries up to three deletions: the frame alone, the frame together with a list conjunction
        /// right after it, and the frame together with one right before it. Removing a list element
        /// then need not leave a dangling conjunction.
        /// </summary>
        private IEnumerable<QueryModification> Deletions(IQueryFrame queryFrame)
        {

            IList<IWord> preceding = PrecedingWords(queryFrame);
            IList<IWord> following = FollowingWords(queryFrame);

            List<QueryModification> result = new List<QueryModification>();

            AddDeletion(queryFrame, preceding, following, result);

            // Example: in 'a and b', deleting 'b' leaves preceding 'a and'; the branch further
            // down drops 'and' as well.
            if (following.Count > 0 && m_queryConfig.IsListConjuction(following[0]))
            {
                List<IWord> newFollowing = new List<IWord>();
                // SubList from index 1 drops the conjunction at the front of the following words.
                newFollowing.AddRange(CollectionMethods.SubList<IWord>(following, 1));
                AddDeletion(queryFrame, preceding, newFollowing, result);
            }
            if (preceding.Count > 0 && 
                m_queryConfig.IsListConjuction(preceding[preceding.Count - 1]))
            {
                List<IWord> newPreceding = new
                    List<IWord>(CollectionMethods.SubList<IWord>(preceding, 0, preceding.Count - 1));
                AddDeletion(queryFrame, newPreceding, following, result);
            }


            return result;
        }

        private void AddDeletion(IQueryFrame queryFrame, IList<IWord> pre, IList<IWord> post, 
            List<QueryModification> result)
        {

            // The query as it would read with the frame removed.
            List<IWord> combinedWords = new List<IWord>();
            combinedWords.AddRange(pre);
            combinedWords.AddRange(post);

            // Words from pre.Count on may be replaced, so the words after the gap can adapt. The
            // syntax-only parse is a cheap filter that runs before the config check and the
            // semantic parse.
            ParserStateAndReplacedWord incompleteParse = 
                ParseWithReplacementsFromBeginning(combinedWords, pre.Count, false);
            if (!incompleteParse.IsCompleteParse)
            {
                return;
            }

            if (!m_queryConfig.IsValidDeletion(pre, queryFrame, post))
            {
                return;
            }

            // Parsed again with semantics, so the after-part uses the words the parser actually
            // accepted.
            ParserStateAndReplacedWord finalState =
                ParseWithReplacementsFromBeginning(combinedWords, pre.Count, true);
            List<IWord> wordsInFinalState = finalState.ReplacedWords;


            // Position is pre.Count, the removed length is everything between pre and post, and
            // there is no replacement. Example: six words with a two-word frame at 2 and no
            // conjunctions give position 2 and length 2; also dropping a following conjunction
            // gives length 3.
            result.Add(new QueryModification(m_queryConfig, this,
                pre.Count, Count - pre.Count - post.Count, null,
                pre, CollectionMethods.SubList(wordsInFinalState, pre.Count)
                ));
        }

        /// <summary>
        /// A replacement is an insertion into the gap the frame leaves. Insertions receives the
        /// words around the frame, so each result's position and length already cover the frame;
        /// the config then filters them.
        /// </summary>
        private IEnumerable<QueryModification> Replacements(IQueryFrame queryFrame)
        {
            IList<IWord> preceding = PrecedingWords(queryFrame);
            IList<IWord> following = FollowingWords(queryFrame);

            List<QueryModification> insertions = 
                Insertions(preceding, following);
            List<QueryModification> results =
                new List<QueryModification>();
            foreach (QueryModification insertion in insertions)
            {
                if (m_queryConfig.IsValidReplacement(preceding, queryFrame, following, insertion.Replacement))
                {
                    results.Add(insertion);
                }
            }
            return results;
        }

        /// <summary>
        /// wordIndex may equal Count, which appends after the last word; anything outside 0..Count
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private IEnumerable<QueryModification> InsertionsAt(int wordIndex)
        {
            if (wordIndex < 0 || wordIndex > Count)
            {
                throw new ArgumentOutOfRangeException("wordIndex", wordIndex.ToString());
            }
            IList<IWord> preceding = this.GetRange(0, wordIndex);
            IList<IWord> following = this.GetRange(wordIndex, Count - wordIndex);
            
            List<QueryModification> insertions =
                Insertions(preceding, following);
            List<QueryModification> results =
                new List<QueryModification>();
            foreach (QueryModification insertion in insertions)
            {
                // Unlike replacements, insertion validity is also judged against the existing
                // query frames, which are passed to the config.
                if (m_queryConfig.IsValidInsertion(preceding, insertion.Replacement, following, m_queryFrames))
                {
                    results.Add(insertion);
                }
            }
            return results;
        }

        /// <summary>
        /// Collects candidate insertions for the gap between pre and post in three shapes: an
        /// example frame, the frame followed by a conjunction, and a conjunction followed by the
        /// frame.
        /// </summary>
        private List<QueryModification> Insertions(IList<IWord> pre, IList<IWord> post)
        {
            List<QueryModification> result = new List<QueryModification>();
            // pre.Count + 1 lies past every word, so the prefix is parsed exactly as it is; this
            // state is the starting point for every candidate.
            ParserStateAndReplacedWord preState =
                ParseWithReplacementsFromBeginning(pre, pre.Count + 1, true);

            // Follow tokens are the terminals the parser can accept next. Only frame terminals
            // whose category QueryConfig accepts lead to suggestions.
            foreach (Token followToken
                in m_syntacticParser.FollowTokens(preState.ParserState, pre.Count))
            {
                NLIFrameTerminal frameTerminal = 
                    followToken.TerminalSymbol as NLIFrameTerminal;
                if (frameTerminal != null &&
                    m_queryConfig.IsValidQueryFrameCategory(frameTerminal.NLINonterminal.Category))
                {
                    foreach (IFrame insertionFrame in Insertions(frameTerminal.NLINonterminal))
                    {
                        AddModification(pre, post, result, preState, insertionFrame);
                    }
                    // Appending a conjunction lets the inserted element start a list with the
                    // words that follow.
                    foreach (IWord conjunction in m_queryConfig.ExampleConjunctions())
                    {
                        foreach (IFrame insertionFrame in Insertions(frameTerminal.NLINonterminal))
                        {
                            Frame suffixFrame = insertionFrame as Frame;
                            suffixFrame = (Frame) suffixFrame.AppendWord(conjunction);
                            AddModification(pre, post, result, preState, suffixFrame);
                        }
                    }
                }
            }

            // For a leading conjunction the parser is first advanced past it, since the frames
            // allowed after a conjunction can differ from those allowed right after pre.
            foreach (IWord conjunction in m_queryConfig.ExampleConjunctions())
            {
                // With firstReplaceableWord 1, the conjunction at index pre.Count may be replaced
                // unless pre is empty.
                ParserStateAndReplacedWord modPreState =
                    ParseWithReplacements(preState, new IWord[] { conjunction }, 1, true);

                foreach (Token followToken
                    in m_syntacticParser.FollowTokens(modPreState.ParserState, pre.Count))
                {
                    NLIFrameTerminal frameTerminal =
                        followToken.TerminalSymbol as NLIFrameTerminal;
                    if (frameTerminal != null &&
                        m_queryConfig.IsValidQueryFrameCategory(frameTerminal.NLINonterminal.Category))
                    {
                        foreach (IFrame insertionFrame in Insertions(frameTerminal.NLINonterminal))
                        {
                            Frame prefixFrame = insertionFrame as Frame;
                            prefixFrame = (Frame) prefixFrame.PrependWord(conjunction);
                            // The candidate still starts from preState, so the conjunction is
                            // parsed again as part of the inserted frame.
                            AddModification(pre, post, result, preState, prefixFrame);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Checks one candidate and, if it passes, adds it to the list passed in as insertions.
        /// </summary>
        private void AddModification(IList<IWord> pre, IList<IWord> post, 
            List<QueryModification> insertions, ParserStateAndReplacedWord preState,
            IFrame insertionFrame)
        {
            // The candidate followed by the original words after the gap, which must still parse
            // behind it.
            List<IWord> insertionWithOrgPost = new List<IWord>();
            insertionWithOrgPost.AddRange(insertionFrame);
            insertionWithOrgPost.AddRange(post);

            // Replacement is allowed from index 1. With a nonempty prefix this covers every
            // inserted and following word, since their indices start at pre.Count; with an empty
            // prefix the first inserted word must match exactly.
            ParserStateAndReplacedWord incompleteParse =
                ParseWithReplacements(preState, insertionWithOrgPost, 1, false);
            // Syntax-only check first; a candidate that cannot complete the sentence is dropped
            // before the semantic parse.
            if (!m_syntacticParser.IsCompleteParse(incompleteParse.ParserState))
            {
                return;
            }

            ParserStateAndReplacedWord finalState =
                ParseWithReplacements(preState, insertionWithOrgPost, 1, true);
            // Rejected when no semantic result passes QueryConfig.IsSemanticsValid.
            if (!HasValidParseResult(finalState.ParserState))
            {
                return;
            }

            // Gives each word the entity and default parameters of the best valid parse. The check
            // above already found a valid result, so the no-valid-result exception is not reached
            // here.
            List<IWord> wordsInFinalState = ResetReporColumnsAndQueryParams(finalState);


            // The replacement frame is rebuilt from the final words, not from the candidate,
            // because the parser may have swapped words; the before and after parts come from
            // those same words. Example: a five-word query, a two-word frame at 2 and a three-word
            // candidate give position 2, removed length 2, replacement words 2–4, and an
            // after-part from index 5.
            insertions.Add(new QueryModification(m_queryConfig, this, pre.Count,
                Count - pre.Count - post.Count, new Frame(
                CollectionMethods.SubList(wordsInFinalState, pre.Count, 
                    insertionFrame.Count),
                insertionFrame.HeadIndex, insertionFrame.Category,
                insertionFrame.SyntacticCategory),
                CollectionMethods.SubList(wordsInFinalState, 0, pre.Count),
                CollectionMethods.SubList(wordsInFinalState, pre.Count + insertionFrame.Count)));
        }

        /// <summary>
        /// Each expansion of the nonterminal becomes a Frame of example words, keeping the
        /// expansion's head index and category; its syntactic category is the nonterminal's
        /// category. The cast to NLINonterminal assumes callers pass one.
        /// </summary>
        private List<IFrame> Insertions(IGrammarSymbol symbol)
        {
            List<IFrame> result = new List<IFrame>();
            List<NLIGrammar.ExpandResult> expanded = m_grammarExample.Expand(symbol);
            foreach (NLIGrammar.ExpandResult expandResult in expanded)
            {
                List<IWord> wordList = new List<IWord>();
                foreach (NLITerminal terminal in expandResult.List)
                {
                    wordList.Add(NLITerminalToWord(terminal));
                }
                string syntacticCategory = ((NLINonterminal)symbol).Category;
                result.Add(new Frame(wordList, 
                    expandResult.HeadIndex, expandResult.Category, syntacticCategory));
            }
            return result;
        }
        

        /// <summary>
        /// Words before the frame.
        /// </summary>
        private IList<IWord> PrecedingWords(IQueryFrame queryFrame)
        {
            IList<IWord> preceding =
                GetRange(0, queryFrame.PositionInQuery);
            return preceding;
        }

        /// <summary>
        /// Words after the frame: everything from its end to the end of the query.
        /// </summary>
        private IList<IWord> FollowingWords(IQueryFrame queryFrame)
        {
            IList<IWord> following =
                GetRange(queryFrame.PositionInQuery + queryFrame.Count,
                Count - queryFrame.PositionInQuery - queryFrame.Count);
            return following;
        }

        /// <summary>
        /// Parses with the semantics parser, then rebuilds the word list and query frames from the
        /// result. With allowChanges false the first replaceable index lies past the end, so no
        /// word may change; with true it is 0, so any word may be swapped for another matching
        /// terminal.
        /// </summary>
        private void SetWords(List<IWord> words, bool allowChanges)
        {
            ParserStateAndReplacedWord finalState = 
                ParseWithReplacementsFromBeginning(words, allowChanges ? 0 : words.Count + 1, 
                true);

            // On failure, walks back over trailing steps whose parser state is empty to the last
            // step that still parsed, and names its word. Example: in 'a b c' where 'b' fails, the
            // steps for 'b' and 'c' are empty, so the message points near 'a'. If even the first
            // word fails, the walk reaches the start node, which has no word.
            if (!m_semanticsParser.IsCompleteParse(finalState.ParserState))
            {
                ParserStateAndReplacedWord last = finalState;
                while (last.ParserState.Count == 0 && last.Previous != null)
                {
                    last = last.Previous;
                }
                String errorPosition = last.ReplacedWord != null ? "word '" + 
                    last.ReplacedWord.BaseSurfaceForm + "'" : " the first word";
                throw new ArgumentException("Cannot parse question '" + 
                    CollectionMethods.ToString(words) + "'. Syntax error near " + errorPosition + ".",
                    "initialSurfaceForms");
            }

            // Throws ApplicationException when the parse is complete but no result has valid
            // semantics.
            List<IWord> wordsInFinalState = ResetReporColumnsAndQueryParams(finalState);

            // The enriched words are parsed once more to build the frames.
            CreateQueryFrames(wordsInFinalState);
        }
        #region Query Frames
        private void CreateQueryFrames(IList<IWord> words)
        {
            // Count + 1 means no word may be replaced while the frames are built.
            CreateQueryFrames(words, words.Count + 1);
        }

        private void CreateQueryFrames(IList<IWord> words, int firstReplaceableWordIndex)
        {
            // Frames and words are reset together, so positions in the frames always refer to the
            // words just added.
            m_queryFrames = new Set<IQueryFrame>();
            Clear();

            // Add new words
            AddRange(words);

            // An empty list has no parse tree and no frames. Otherwise the best valid result's
            // tree is walked from word index 0.
            if (words.Count > 0)
            {
                // Parse with replacements to add query frames
                ParserResult fParseResult =
                    ParseWithReplacementsAndReturnFirstParseResult(words,
                    firstReplaceableWordIndex);
                AddParseNode(fParseResult.Tree, 0);
            }

            // Add query frames for conjoined list elements
            List<QueryFrame> additionalQueryFrames = new List<QueryFrame>();
            // A list element next to a conjunction also gets a frame that includes the
            // conjunction, one for each side, so deleting or replacing it can take the conjunction
            // along.
            foreach (IQueryFrame queryFrame in m_queryFrames)
            {
                if (m_queryConfig.IsListElement(queryFrame.SyntacticCategory))
                {
                    if (queryFrame.PositionInQuery > 0 && 
                        m_queryConfig.IsListConjuction(this[queryFrame.PositionInQuery - 1]))
                    {
                        List<IWord> conjoined = new List<IWord>();
                        conjoined.AddRange(queryFrame);
                        conjoined.Insert(0, this[queryFrame.PositionInQuery - 1]);
                        // Prepending the conjunction moves the frame start back by one and shifts
                        // the head index up by one. Example: an element at 4 with head 0, after a
                        // conjunction at 3, becomes a frame at 3 with head 1.
                        additionalQueryFrames.Add
                            (new QueryFrame(conjoined, queryFrame.PositionInQuery - 1, 
                            queryFrame.HeadIndex + 1, queryFrame.Category, queryFrame.SyntacticCategory));
                    }
                    if (queryFrame.PositionInQuery + queryFrame.Count < Count &&
                        m_queryConfig.IsListConjuction(this[queryFrame.PositionInQuery + queryFrame.Count]))
                    {
                        List<IWord> conjoined = new List<IWord>();
                        conjoined.AddRange(queryFrame);
                        conjoined.Add(this[queryFrame.PositionInQuery + queryFrame.Count]);
                        // Appending the conjunction keeps the start and the head index unchanged.
                        additionalQueryFrames.Add
                            (new QueryFrame(conjoined, queryFrame.PositionInQuery, 
                            queryFrame.HeadIndex, queryFrame.Category, queryFrame.SyntacticCategory));
                    }
                }
            }
            // Added after the loop, because the set is being enumerated above.
            foreach (IQueryFrame queryFrame in additionalQueryFrames)
            {
                m_queryFrames.Add(queryFrame);
            }
        }

        /// <summary>
        /// What one parse-tree subtree covers: its words, the absolute index of its head word and
        /// the head's category.
        /// </summary>
        private class AddParseNodeResult
        {
            private int m_headIndex;
            private string m_category;
            private List<IWord> m_words;

            public int HeadIndex
            {
                get { return m_headIndex; }
            }

            public string Category
            {
                get { return m_category; }
            }

            public List<IWord> Words
            {
                get { return m_words; }
            }
            public AddParseNodeResult(int headIndex, String category, List<IWord> words)
            {
                m_headIndex = headIndex;
                m_category = category;
                m_words = words;
            }
        }


        /// <summary>
        /// Walks the parse tree depth-first, matching leaves to consecutive words from wordIndex
        /// on, and records a query frame for interior nodes with a qualifying Parent.
        /// </summary>
        private AddParseNodeResult AddParseNode(ParserTreeNode node, int wordIndex)
        {
            // A token leaf covers exactly the word at wordIndex; that word is its own head, and
            // the terminal's category is the head category.
            if (node.Token != null)
            {
                NLITerminal terminal = node.Token.TerminalSymbol as NLITerminal;
                IWord surfaceFormFromCategory = this[wordIndex];
                List<IWord> words = new List<IWord>();
                words.Add(surfaceFormFromCategory);
                return new AddParseNodeResult(wordIndex, terminal.Category, words);
            }
            else
            {
                if (node.Children != null)
                {
                    List<IWord> words = new List<IWord>();
                    int childIndex = 0;
                    int headIndex = wordIndex;
                    String headCategory = null;
                    int startIndex = wordIndex;
                    // Children take words from left to right, and the head comes from the child at
                    // node.HeadIndex. Example: children covering words 0–1 (head 1) and word 2,
                    // with HeadIndex 0, give head 1.
                    foreach (ParserTreeNode child in node.Children)
                    {
                        AddParseNodeResult result =
                            AddParseNode(child, wordIndex);
                        if (result != null)
                        {
                            words.AddRange(result.Words);
                            wordIndex += result.Words.Count;
                            if (childIndex == node.HeadIndex)
                            {
                                headIndex = result.HeadIndex;
                                headCategory = result.Category;
                            }
                        }
                        childIndex++;
                    }

                    // A frame is recorded only when the node's Parent is an NLINonterminal whose
                    // category QueryConfig accepts as a query frame category.
                    NLINonterminal nonterminal = node.Parent as NLINonterminal;
                    if (nonterminal != null)
                    {
                        if (m_queryConfig.IsValidQueryFrameCategory(nonterminal.Category))
                        {
                            // The stored head index is relative to the frame start; for example,
                            // start 3 and absolute head 4 give 1.
                            IQueryFrame queryFrame = new
                                QueryFrame(words, startIndex,
                                headIndex - startIndex, headCategory, nonterminal.Category);
                            m_queryFrames.Add(queryFrame);
                        }
                    }
                    return new AddParseNodeResult(headIndex, headCategory, words);
                }
            }
            // A node with neither a token nor children covers no words; callers skip a null result
            // without advancing the index.
            return null;
        }
        #endregion Query Frames



        /// <summary>
        /// Uses the best valid semantic result to give each word of the final parse its entity,
        /// part of speech and default query parameters. Throws ApplicationException if no result
        /// passes QueryConfig.
        /// </summary>
        private List<IWord> ResetReporColumnsAndQueryParams(ParserStateAndReplacedWord finalState)
        {
            ParserResult bestParseResult = BestValidParseResult(finalState.ParserState);
            if (bestParseResult == null)
            {
                throw new ApplicationException("The query has no valid semantics");
            }
            Semantics semantics = bestParseResult.Object as Semantics;
            QueryInfo queryInfo = new QueryInfo(semantics);
            List<IWord> wordsInFinalState = new List<IWord>();
            int wordIndex = 0;
            foreach (IWord word in finalState.ReplacedWords)
            {
                // Each word is looked up in QueryInfo by its position in the parsed sequence. A
                // word with no syntactic category gets PartOfSpeechEnum.Any.
                Word newWord = (Word) word;
                SyntacticCategory syntacticCategory =
                    WordSyntacticCategory(queryInfo, wordIndex) as SyntacticCategory;
                newWord = newWord.SetEntity(
                    Entity(queryInfo, wordIndex),
                    syntacticCategory == null ? PartOfSpeechEnum.Any :
                    syntacticCategory.PartOfSpeech);
                // The parameters come from all referents of the word; the list may be empty.
                newWord = newWord.SetQueryParams(
                    DefaultQueryParams(queryInfo, wordIndex));
                wordsInFinalState.Add(newWord);
                wordIndex++;
            }
            return wordsInFinalState;
        }


        /// <summary>
        /// Returns the syntactic category of the first referent that has both an entity and a
        /// category; null when the word has no referents or none of them qualifies.
        /// </summary>
        private SyntacticCategory WordSyntacticCategory(QueryInfo queryInfo, int wordIndex)
        {
            IEnumerable<Referent> referents =
                queryInfo.Referents(wordIndex);
            if (referents == null)
            {
                return null;
            }
            foreach (Referent referent in referents)
            {
                Entity entity = queryInfo.Entity(referent);
                if (entity != null)
                {
                    SyntacticCategory synCat = queryInfo.SyntacticCategory(referent);
                    if (synCat != null)
                    {
                        return synCat;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// The first referent that has an entity; this may not be the referent
        /// WordSyntacticCategory picks.
        /// </summary>
        private Entity Entity(QueryInfo queryInfo, int wordIndex)
        {
            IEnumerable<Referent> referents =
                queryInfo.Referents(wordIndex);
            if (referents == null)
            {
                return null;
            }
            foreach (Referent referent in referents)
            {
                Entity entity = queryInfo.Entity(referent);
                if (entity != null)
                {
                    return entity;
                }
            }
            return null;
        }


        /// <summary>
        /// Collects the defaults of every referent of the word, skipping null lists; never returns
        /// null.
        /// </summary>
        private IEnumerable<QueryParameter> DefaultQueryParams(QueryInfo queryInfo, int wordIndex)
        {
            List<QueryParameter> queryParams = new List<QueryParameter>();
            IEnumerable<Referent> referents =
                queryInfo.Referents(wordIndex);
            if (referents == null)
            {
                return queryParams;
            }
            foreach (Referent referent in referents)
            {
                IEnumerable<QueryParameter> qParams =
                    queryInfo.DefaultQueryParameters(referent);
                if (qParams != null)
                {
                    queryParams.AddRange(qParams);
                }
            }
            return queryParams;
        }


        /// <summary>
        /// Each string must equal a terminal surface form exactly, and the first matching
        /// NLITerminal wins. The search scans all terminals for each word, so the cost grows with
        /// words times terminals.
        /// </summary>
        private List<IWord> SurfaceFormsToWords(IEnumerable<string> initialSurfaceForms)
        {
            List<IWord> words = new List<IWord>();
            foreach (string surfaceForm in initialSurfaceForms)
            {
                bool found = false;
                foreach (ITerminalSymbol terminal in
                    m_semanticsParser.Grammar.TerminalSymbols)
                {
                    NLITerminal sTerminal = terminal as NLITerminal;
                    if (sTerminal != null && sTerminal.SurfaceForm.Equals(surfaceForm))
                    {
                        words.Add(NLITerminalToWord(sTerminal));
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    throw new ArgumentException("Unknown word '" + surfaceForm + "'.",
                        "initialSurfaceForms");
                }
            }
            return words;
        }


        /// <summary>
        /// An NLI terminal keeps its surface form and category; a frame terminal becomes a word
        /// named by its nonterminal, with an empty category; any other terminal gives null. The
        /// remaining Word fields start empty.
        /// </summary>
        private Word NLITerminalToWord(ITerminalSymbol terminal)
        {
            NLITerminal nliTterminal = terminal as NLITerminal;
            if (nliTterminal != null)
            {
                return new Word(nliTterminal.SurfaceForm, nliTterminal.Category,
                    false, null, PartOfSpeechEnum.Any, null, null, null, null);
            }
            NLIFrameTerminal nliFTterminal = terminal as NLIFrameTerminal;
            if (nliFTterminal != null)
            {
                return new Word(nliFTterminal.NLINonterminal.ToString(), "",
                    false, null, PartOfSpeechEnum.Any, null, null, null, null);
            }
            return null;
        }

        /// <summary>
        /// Syntax-only parse with no replacements, one word at a time; true only for a complete
        /// parse.
        /// </summary>
        private bool CanParse(IEnumerable<IWord> words)
        {
            ParserStateAndReplacedWord parserState =
                StartParserStateAndReplacedWord(false);
            int wordIndex = 0;
            foreach (IWord word in words)
            {
                parserState = ParserStep(parserState, word, wordIndex, false, false);
                wordIndex++;
            }
            return m_syntacticParser.IsCompleteParse(parserState.ParserState);
        }


        /// <summary>
        /// Returns the best valid semantic result, or null when none passes QueryConfig.
        /// </summary>
        private ParserResult ParseWithReplacementsAndReturnFirstParseResult(IEnumerable<IWord> words,
            int firstReplaceableWord)
        {
            ParserStateAndReplacedWord finalState =
                ParseWithReplacementsFromBeginning(words,
                firstReplaceableWord, true);
            return BestValidParseResult(finalState.ParserState);
        }

        /// <summary>
        /// True as soon as any result's semantics pass QueryConfig.
        /// </summary>
        private bool HasValidParseResult(ParserState parserState)
        {
            foreach (ParserResult parseResult in m_semanticsParser.Results(parserState))
            {
                if (m_queryConfig.IsSemanticsValid(parseResult.Object as Semantics))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Among results with valid semantics, keeps the least under ComparableParserResult's
        /// ordering. A result replaces best only when best compares greater, so ties keep the
        /// earlier result.
        /// </summary>
        private ParserResult BestValidParseResult(ParserState parserState)
        {
            ComparableParserResult best = null;
            foreach (ParserResult parseResult in m_semanticsParser.Results(parserState))
            {
                if (m_queryConfig.IsSemanticsValid(parseResult.Object as Semantics))
                {
                    if (best == null)
                    {
                        best = new ComparableParserResult(parseResult);
                    }
                    else
                    {
                        ComparableParserResult current = new ComparableParserResult(parseResult);
                        if (best.CompareTo(current) == 1)
                        {
                            best = current;
                        }
                    }
                }
            }
            return best == null ? null : best.ParserResult;
        }

        /// <summary>
        /// Parses <paramref name="words"/> from the start state of the <see cref="Parser"/>.
        /// Words at or after <paramref name="firstReplaceableWord"/> may be replaced by
        /// matching terminals of the grammar. The words actually used are available from
        /// the returned state.
        /// </summary>
        /// <param name="words">The words to parse.</param>
        /// <param name="firstReplaceableWord">The index of the first possible
        /// replaceable word.</param>
        /// <param name="generateSemantics">If <c>true</c> the <see cref="Parser"/> will
        /// generate semantics.</param>
        private ParserStateAndReplacedWord ParseWithReplacementsFromBeginning(
            IEnumerable<IWord> words, int firstReplaceableWord, bool generateSemantics)
        {
            ParserStateAndReplacedWord parserState =
                StartParserStateAndReplacedWord(generateSemantics);
            parserState =
                ParseWithReplacements(parserState, words, firstReplaceableWord, generateSemantics);
            return parserState;
        }

        private ParserStateAndReplacedWord StartParserStateAndReplacedWord(bool generateSemantics)
        {
            // The start node carries no word and is not marked complete, so chains built on it
            // count only real steps.
            ParserStateAndReplacedWord parserState =
                new ParserStateAndReplacedWord(null, SelectParser(generateSemantics).StartState(),
                false, null);
            return parserState;
        }

        private ParserStateAndReplacedWord ParseWithReplacements(
            ParserStateAndReplacedWord parserStateAndReplacedWord,
            IEnumerable<IWord> words, 
            int firstReplaceableWord, bool generateSemantics)
        {
            // Word indices continue from the words already in the chain, so a parse resumed from a
            // prefix state numbers its words after the prefix.
            int wordIndex = parserStateAndReplacedWord.ReplacedWords.Count;
            foreach (IWord word in words)
            {
                // Words at indices below firstReplaceableWord must match exactly.
                bool allowReplacement = wordIndex >= firstReplaceableWord;

                parserStateAndReplacedWord = ParserStep(
                    parserStateAndReplacedWord, word, wordIndex,
                    allowReplacement, generateSemantics);
                wordIndex++;
            }
            return parserStateAndReplacedWord;
        }


        private ParserStateAndReplacedWord ParserStep(
            ParserStateAndReplacedWord parserStateAndReplacedWord,
            IWord word, int wordIndex,
            bool allowReplacements, bool generateSemantics)
        {
            // generateSemantics picks the parser, and allowReplacements is forwarded to
            // MatchingTerminals, which supplies the candidate terminals for the word's base
            // surface form.
            Parser parser = SelectParser(generateSemantics);
            IEnumerable<ITerminalSymbol> matchingTerminals =
                ((NLIGrammar)parser.Grammar).MatchingTerminals(word.BaseSurfaceForm, allowReplacements);

            ParserState stateToUse = parser.EmptyState();
            NLITerminal foundTerminal = null;
            // The first candidate that leaves a nonempty parser state is taken. If none does, the
            // step records that failed state and an empty placeholder word; SetWords relies on
            // such empty states to locate a syntax error.
            foreach (ITerminalSymbol terminal in matchingTerminals)
            {
                stateToUse = parser.Step(parserStateAndReplacedWord.ParserState,
                    parser.Token(terminal, wordIndex));
                if (stateToUse.Count > 0)
                {
                    foundTerminal = terminal as NLITerminal;
                    break;
                }
            }

            // The new word keeps the old word's entity, part of speech, filter, expression and
            // parameters, but keeps its selections only if the accepted surface form equals the
            // old base form.
            Word existingWord = word as Word;

            return new ParserStateAndReplacedWord(
                parserStateAndReplacedWord, stateToUse,
                parser.IsCompleteParse(stateToUse),
                foundTerminal == null ?
                new Word("", "", false, null, PartOfSpeechEnum.Any, null, null, null, null) :
                new Word(foundTerminal.SurfaceForm, foundTerminal.Category,
                false, existingWord.Entity, existingWord.PartOfSpeech, 
                existingWord.FilterFormula, existingWord.WordExpression, 
                foundTerminal.SurfaceForm.Equals(existingWord.BaseSurfaceForm) ? 
                    existingWord.Selections : null,
                existingWord.QueryParameters));
        }

        private Parser SelectParser(bool generateSemantics)
        {
            if (generateSemantics)
            {
                return m_semanticsParser;
            }
            return m_syntacticParser;
        }

        /// <summary>
        /// The semantics of the query. The semantics contains the semantics of all words in the
        /// query, conjoined with AND, combined with <see cref="Word.FilterFormula"/>,
        /// <see cref="Word.SelectionsFormula"/> and <see cref="Word.QueryParameters"/>.
        /// </summary>
        public Semantics Semantics
        {
            // Parses the current words again without replacement, then asserts each word's filter,
            // selections and parameters as facts on a referent named after the word's base surface
            // form and position.
            get
            {
                Semantics result = ParsedSemantics();
                int referentCounter = 0;
                foreach (IWord anyWord in this)
                {
                    Word word = anyWord as Word;
                    // Add filter and selections as facts to semantics.
                    Referent referent = new Referent(word.BaseSurfaceForm, referentCounter);
                    // The filter and the word expression are joined into one formula before being
                    // asserted.
                    AddFilterToSemantics(result,
                        FormulaBuilder.CreateJoin(word.FilterFormula, word.WordExpressionFormula), 
                        referent);
                    AddSelectionsToSemantics(result, word.SelectionsFormula, referent);
                    AddQueryParametersToSemantics(result, word.QueryParameters, referent);
                    referentCounter++;
                }
                return result;
            }
        }

        private Semantics ParsedSemantics()
        {
            // No word is replaceable, so the semantics reflect the words as stored.
            ParserResult parseResult =
                ParseWithReplacementsAndReturnFirstParseResult(this, Count + 1);
            Semantics semantics = parseResult.Object as Semantics;
            return semantics;
        }

        /// <summary>
        /// Asserts nothing for a null formula; otherwise Word.InstanceReferent in the formula is
        /// substituted with this word's referent, so the fact binds to this word.
        /// </summary>
        internal void AddFilterToSemantics(Semantics semantics, Formula filterFormula, Referent referent)
        {
            if (filterFormula != null)
            {
                semantics.World.AssertFact(
                    new Fact(CategoryEnum.Filter, true, referent,
                    new ReferentSubstitutor(Word.InstanceReferent, referent, null).Map(filterFormula)));
            }
        }

        /// <summary>
        /// The same substitution, applied to the selections formula.
        /// </summary>
        internal void AddSelectionsToSemantics(Semantics semantics, Formula selectionsFormula, 
            Referent referent)
        {
            if (selectionsFormula != null)
            {
                semantics.World.AssertFact(
                    new Fact(CategoryEnum.SelectionFormula, true, referent,
                    new ReferentSubstitutor(Word.InstanceReferent, referent, null).Map(selectionsFormula)));
            }
        }


        /// <summary>
        /// Only null is skipped; an empty parameter list is still asserted as a fact.
        /// </summary>
        private static void AddQueryParametersToSemantics(Semantics semantics,
            IEnumerable<QueryParameter> queryParameters, Referent referent)
        {
            if (queryParameters != null)
            {
                semantics.World.AssertFact(
                    new Fact(CategoryEnum.QueryParameters, true, referent,
                    queryParameters));
            }
        }

        /// <summary>
        /// The names of simple answer measures that were selected by the user. These measures
        /// will be shown in the answer if there's a unique set of values for simple answer 
        /// measures.
        /// </summary>
        public IEnumerable<string> SelectedSimpleAnswerMeasureNames
        {
            // The getter returns the live list.
            get { return m_selectedSimpleAnswerMeasureNames; }
            set
            {
                // The setter copies into the existing list; with a null value the list is cleared
                // and then AddRange throws.
                m_selectedSimpleAnswerMeasureNames.Clear();
                m_selectedSimpleAnswerMeasureNames.AddRange(value);
            }
        }

        #region Implementation of ILISPSerializableWithCreation
        /// <summary>
        /// Reads data members from an enumeration of LISP expressions. The caller is responsible for
        /// advancing the enumeration by calling <see cref="M:System.Collections.IEnumerator.MoveNext"/>
        /// before calling this method for the first time.
        /// </summary>
        /// <param name="exprEnumerator">An enumerator of LISP expressions. During a call to this method,
        /// <see cref="System.Collections.IEnumerator.MoveNext"></see> must have returned
        /// <see langword="true"/> since last time the enumerator was advanced (or since the
        /// <see cref="System.Collections.IEnumerator.MoveNext"></see> was first called if this method is
        /// being called for the first time).</param>
        public override void ReadMembers(IEnumerator<LISPExpression> exprEnumerator)
        {
            // Reads in the same order WriteMembers writes: base members first, then the measure
            // names.
            base.ReadMembers(exprEnumerator);
            LISPSerializer.ReadCollection(exprEnumerator, m_selectedSimpleAnswerMeasureNames,
                new StringLISPSerializer());

            // Parsing needs the parsers and config that Create copies in. If the stored words no
            // longer parse, each word with an entity name gets the base form the config gives for
            // that entity and part of speech, and the words are parsed again with replacement
            // allowed at every position.
            if (!CanParse(this))
            {
                // Replace words with their base surface forms, since these word might have been changed
                // after the last save
                List<IWord> fixedBaseWords = new List<IWord>();
                foreach (IWord tWord in this)
                {
                    Word word = (Word)tWord;
                    if (word.EntityName != null)
                    {
                        string properWord = m_queryConfig.FindWordBaseForm(
                            word.EntityName, word.PartOfSpeech);
                        if (properWord != null && !word.BaseSurfaceForm.Equals(properWord))
                        {
                            word = word.SetBaseSurfaceForm(properWord);
                        }
                    }
                    fixedBaseWords.Add(word);
                }
                // Throws ArgumentException if even the corrected words cannot be parsed.
                SetWords(fixedBaseWords, true);

            }
            else
            {
                // Words that still parse are parsed again as they are, which rebuilds the frames,
                // entities and default parameters.
                SetWords(this, false);
            }
        }

        /// <summary>
        /// Writes data members to a list of LISP expressions. When this method returns, <paramref name="exprs"/>
        /// will have a number of expressions added to it.
        /// </summary>
        /// <param name="exprs">The expressions to which the data members are to be added.</param>
        public override void WriteMembers(List<LISPExpression> exprs)
        {
            // Only the words, through the base class, and the measure names are written; parsers,
            // config and frames are restored on read.
            base.WriteMembers(exprs);
            LISPSerializer.WriteCollection(exprs, m_selectedSimpleAnswerMeasureNames,
                new StringLISPSerializer());
        }


        /// <summary>
        /// Creates a new object of the type that must be released in
        /// a call to <c>ReleaseFromCreationReferencesTo</c>.
        /// Used to avoid dependencies that are later removed.
        /// Should not not populate its object referennces.
        /// </summary>
        /// <returns>A new instance of the same type as the receiving object.</returns>
        public override ILISPSerializableWithCreation Create()
        {
            // Copies the non-serialized collaborators so ReadMembers can parse; the query-frame
            // set is shared with this object until the new instance's SetWords replaces it.
            // EditPosition starts at 0 and the name list starts empty.
            ReparsingQuery result = new ReparsingQuery();
            result.m_semanticsParser = m_semanticsParser;
            result.m_syntacticParser = m_syntacticParser;
            result.m_grammarExample = m_grammarExample;
            result.m_queryFrames = m_queryFrames;
            result.m_queryConfig = m_queryConfig;
            return result;
        }


        #endregion

        /// <summary>
        /// One node per parsed word, in a chain linked backwards: the parser state after the word,
        /// whether that state is a complete parse, and the word actually accepted. Nodes can share
        /// a prefix, as all of Insertions' candidates share preState.
        /// </summary>
        private class ParserStateAndReplacedWord
        {
            private ParserStateAndReplacedWord m_previousParserStateAndReplacedWord;
            private ParserState m_parserState;
            private bool m_isCompleteParse;
            private IWord m_replacedWord;


            public ParserStateAndReplacedWord(ParserStateAndReplacedWord previousParserStateAndReplacedWord,
                ParserState parserState, bool isCompleteParse, IWord replacedWord)
            {
                m_previousParserStateAndReplacedWord = previousParserStateAndReplacedWord;
                m_parserState = parserState;
                m_isCompleteParse = isCompleteParse;
                m_replacedWord = replacedWord;
            }

            public ParserStateAndReplacedWord Previous
            {
                get { return m_previousParserStateAndReplacedWord; }
            }

            public ParserState ParserState
            {
                get { return m_parserState; }
            }

            public bool IsCompleteParse
            {
                get { return m_isCompleteParse; }
            }

            public IWord ReplacedWord
            {
                get { return m_replacedWord; }
            }

            
            /// <summary>
            /// Rebuilt on every access by walking back to the start; the start node's null word is
            /// skipped, so the count equals the number of steps.
            /// </summary>
            public List<IWord> ReplacedWords
            {
                get
                {
                    List<IWord> result = new List<IWord>();
                    CollectReplacedWords(result);
                    return result;
                }
            }


            /// <summary>
            /// Recursive, so its depth equals the number of words; earlier words are added first,
            /// which keeps query order.
            /// </summary>
            private void CollectReplacedWords(List<IWord> words)
            {
                // Add all words present in preceding state
                if (m_previousParserStateAndReplacedWord != null)
                {
                    m_previousParserStateAndReplacedWord.CollectReplacedWords(words);
                }

                // Add word for this state, if any
                if (m_replacedWord != null)
                {
                    words.Add(m_replacedWord);
                }
            }
        }
    }
}

/*
 * Extends Grammar with three lookups: terminals indexed by their text, a one-way replacement map
 * between terminals, and a cache of every terminal sequence a symbol can derive. AddTerminalSymbol
 * fills the text index whenever the base grammar accepts a terminal. MatchingTerminals reads that
 * index and can append replacements registered through AddReplacement. Expand walks productions
 * recursively, recording for each derived sequence its head position, head category and a semantic
 * value built by each production's SemanticsBuilder.
 */
using System;
using System.Collections.Generic;

using Jalrelix.Syntax;
using Jalrelix.Parsing;
using Jalrelix.Utility;

namespace Jalrelix.GrammarGeneration
{
    /// <summary>
    /// An NLI grammar with various methods to retrieve grammar symbols and tagged terminal sequences.
    /// </summary>
    [Serializable]
    public class NLIGrammar : Grammar
    {
        private GrammarConfig m_grammarConfig;
        /// <summary>
        /// Keys are SurfaceForm for NLITerminal and ToString for NLIFrameTerminal, which is the
        /// wrapped nonterminal's "nt:..." key. One text can map to several terminals.
        /// </summary>
        private Dictionary<string, List<ITerminalSymbol>> m_stringToTerminals = new Dictionary<string, List<ITerminalSymbol>>();
        /// <summary>
        /// Filled only through AddReplacement. Replacements are not followed transitively when
        /// matching.
        /// </summary>
        private Dictionary<NLITerminal, Set<NLITerminal>> m_replacements = new Dictionary<NLITerminal, Set<NLITerminal>>();
        /// <summary>
        /// Filled by the public Expand while it holds the lock on this instance. Once stored, an
        /// entry is returned unchanged on later calls.
        /// </summary>
        private Dictionary<IGrammarSymbol, List<ExpandResult>> m_expansions = new Dictionary<IGrammarSymbol, List<ExpandResult>>();

        public NLIGrammar(GrammarConfig grammarConfig)
        {
            m_grammarConfig = grammarConfig;
        }

        public GrammarConfig Config
        {
            get { return m_grammarConfig; }
        }

        /// <summary>
        /// Only terminals the base grammar accepts get indexed. When the base returns false,
        /// nothing is added here and false is passed on.
        /// </summary>
        protected override bool AddTerminalSymbol(ITerminalSymbol terminalSymbol)
        {
            if (!base.AddTerminalSymbol(terminalSymbol))
                return false;

            string key = null;
            // Terminals of any other type get no key and never appear in MatchingTerminals.
            if (terminalSymbol is NLITerminal)
                key = ((NLITerminal)terminalSymbol).SurfaceForm;
            if (terminalSymbol is NLIFrameTerminal)
                key = ((NLIFrameTerminal)terminalSymbol).ToString();
            if (key != null)
            {
                List<ITerminalSymbol> terminals = new List<ITerminalSymbol>();
                m_stringToTerminals.TryGetValue(key, out terminals);
                if (terminals == null)
                {
                    terminals = new List<ITerminalSymbol>();
                    m_stringToTerminals[key] = terminals;
                }
                // Prune clears and re-adds every production, so a symbol may come here again.
                if (!terminals.Contains(terminalSymbol))
                    terminals.Add(terminalSymbol);
            }
            return true;
        }

        /// <summary>
        /// Returns a new list. Direct matches come first, then the replacements of each NLITerminal
        /// match, in order. Text with no direct match yields an empty list even when replacements
        /// are allowed. A replacement reachable from two matches is added twice.
        /// </summary>
        public IEnumerable<ITerminalSymbol> MatchingTerminals(string surfaceForm, bool allowReplacements)
        {
            List<ITerminalSymbol> terminals;
            m_stringToTerminals.TryGetValue(surfaceForm, out terminals);
            List<ITerminalSymbol> matchingTerminals = new List<ITerminalSymbol>();

            if (terminals != null)
                matchingTerminals.AddRange(terminals);
            
            if (allowReplacements && terminals != null)
            {
                Set<NLITerminal> replaceables;
                foreach (ITerminalSymbol symbol in terminals)
                {
                    NLITerminal nliTerminal = symbol as NLITerminal;
                    if (nliTerminal == null)
                        continue;
                    m_replacements.TryGetValue(nliTerminal, out replaceables);
                    if (replaceables != null)
                    {
                        foreach (NLITerminal replaceable in replaceables)
                            matchingTerminals.Add(replaceable);
                    }
                }
            }
            return matchingTerminals;
        }

        /// <summary>
        /// The lock makes concurrent callers share one cache. The cached list itself is returned,
        /// so a caller that modifies it changes what later calls receive. Expansion starts from a
        /// single empty result with head tracking switched on.
        /// </summary>
        public List<ExpandResult> Expand(IGrammarSymbol symbol)
        {
            lock (this)
            {
                List<ExpandResult> matchingResults;
                m_expansions.TryGetValue(symbol, out matchingResults);
                if (matchingResults != null)
                    return matchingResults;

                List<ExpandResult> initialLists = new List<ExpandResult>();
                initialLists.Add(new ExpandResult());
                matchingResults = Expand(symbol, 0, true, initialLists);
                m_expansions[symbol] = matchingResults;
                
                return matchingResults;
            }
        }
        
        /// <summary>
        /// Threads a list of partial results through the symbol. A terminal appends itself to each
        /// partial sequence. A nonterminal replaces the list with the combined results of all its
        /// productions. Any other symbol leaves the list unchanged. setHeadIndex stays true only
        /// along the chain of production head children from the root, so the terminal reached that
        /// way sets HeadIndex and Category.
        /// </summary>
        private List<ExpandResult> Expand(IGrammarSymbol symbol, int relCDepth, bool setHeadIndex, List<ExpandResult> lists)
        {
            if (symbol is NLITerminal)
            {
                List<ExpandResult> expanded = new List<ExpandResult>();
                foreach (ExpandResult er in lists)
                {
                    // The sequence is copied because the same partial result feeds every
                    // production of the enclosing nonterminal.
                    List<NLITerminal> nts = new List<NLITerminal>();
                    nts.AddRange(er.List);
                    nts.Add((NLITerminal)symbol);
                    ExpandResult add = new ExpandResult(nts);
                    if (setHeadIndex)
                    {
                        add.HeadIndex = nts.Count - 1;
                        add.Category = ((NLITerminal)symbol).Category;
                    }
                    else
                    {
                        add.HeadIndex = er.HeadIndex;
                        add.Category = er.Category;
                    }
                    add.SemanticsStack.AddRange(er.SemanticsStack);
                    // A terminal's semantic value is its position in the sequence. For example,
                    // appending c to [a, b] pushes 2.
                    add.SemanticsStack.Add(nts.Count - 1);
                    expanded.Add(add);
                }
                return expanded;
            }
            else if (symbol is INonterminalSymbol)
            {
                // Counts how many nonterminals with a category starting with "Rel" are open on the
                // current path, to bound expansion through such categories.
                if (symbol is NLINonterminal && ((NLINonterminal)symbol).Category.StartsWith("Rel"))
                    relCDepth++;
                List<ExpandResult> expanded = new List<ExpandResult>();
                IEnumerable<Production> productions = ProductionsWithHead((INonterminalSymbol)symbol);
                foreach (Production p in productions)
                {
                    // From the sixth nested Rel nonterminal on (depth 6), productions whose body
                    // contains another Rel nonterminal are skipped, so Rel nesting stops there.
                    if (5 < relCDepth)
                    {
                        bool hasRelC = false;
                        foreach (IGrammarSymbol s in p.BodyGrammarSymbols)
                        {
                            if (s is NLINonterminal && ((NLINonterminal)s).Category.StartsWith("Rel"))
                            {
                                hasRelC = true;
                                break;
                            }
                        }
                        if (hasRelC)
                            continue;
                    }

                    // Each body symbol consumes the results of the previous one, so a production
                    // yields the cross product of its children's alternatives in body order. From
                    // one input, children with 2 and 3 alternatives give 6 results.
                    List<ExpandResult> childLists = lists;
                    int index = 0;
                    foreach (IGrammarSymbol s in p.BodyGrammarSymbols)
                    {
                        childLists = Expand(s, relCDepth, setHeadIndex && (index == p.HeadIndex), childLists);
                        ++index;
                    }
                    // The production's children left their values as the top
                    // BodyGrammarSymbols.Count stack entries. These are popped, passed to
                    // SemanticsBuilder.Build, and replaced by its single result. For example,
                    // stack [x, 0, 1] under a two-symbol production becomes [x, Build([0, 1])].
                    foreach (ExpandResult inner in childLists)
                    {
                        ExpandResult toAdd = new ExpandResult(inner.List);
                        toAdd.HeadIndex = inner.HeadIndex;
                        toAdd.Category = inner.Category;
                        List<object> parts = CollectionMethods.SubList<object>(inner.SemanticsStack, inner.SemanticsStack.Count - p.BodyGrammarSymbols.Count, p.BodyGrammarSymbols.Count);
                        object semantics = p.SemanticsBuilder.Build(parts);
                        toAdd.SemanticsStack = CollectionMethods.SubList<object>(inner.SemanticsStack, 0, inner.SemanticsStack.Count - p.BodyGrammarSymbols.Count);
                        toAdd.SemanticsStack.Add(semantics);
                        expanded.Add(toAdd);
                    }
                }
                return expanded;
            }
            else
                return lists;
        }

        /// <summary>
        /// Adds to the existing set for fromTerminal or creates a new one. The mapping is one-way,
        /// from fromTerminal to toTerminal only.
        /// </summary>
        internal void AddReplacement(NLITerminal fromTerminal, NLITerminal toTerminal)
        {
            Set<NLITerminal> replacements = new Set<NLITerminal>();
            m_replacements.TryGetValue(fromTerminal, out replacements);
            if (replacements == null)
                replacements = new Set<NLITerminal>();
            replacements.Add(toTerminal);
            m_replacements[fromTerminal] = replacements;
        }

        /// <summary>
        /// Never returns null. An unknown terminal gets a new empty set, while a known one gets the
        /// stored set itself.
        /// </summary>
        public IEnumerable<NLITerminal> GetReplacements(NLITerminal fromTerminal)
        {
            Set<NLITerminal> toTerminals;
            m_replacements.TryGetValue(fromTerminal, out toTerminals);
            if (toTerminals == null)
                return new Set<NLITerminal>();
            else
                return toTerminals;

        }

        /// <summary>
        /// One derived terminal sequence, with the index and category of its head terminal and a
        /// stack of semantic values. After expanding a nonterminal root, the stack holds the single
        /// value built for that root.
        /// </summary>
        public class ExpandResult
        {
            private List<NLITerminal> m_list;
            private int m_headIndex;
            private string m_category;
            private List<object> m_semanticsStack = new List<object>();

            public ExpandResult()
            {
                m_list = new List<NLITerminal>();
                m_headIndex = 0;
            }

            /// <summary>
            /// Stores the given list without copying it.
            /// </summary>
            public ExpandResult(List<NLITerminal> list)
            {
                m_list = list;
                m_headIndex = 0;
            }

            public List<NLITerminal> List
            {
                get { return m_list; }
            }

            public int HeadIndex
            {
                get { return m_headIndex; }
                set { m_headIndex = value; }
            }

            public string Category
            {
                get { return m_category; }
                set { m_category = value; }
            }

            public List<object> SemanticsStack
            {
                get { return m_semanticsStack; }
                set { m_semanticsStack = value; }
            }
        }
    }
}

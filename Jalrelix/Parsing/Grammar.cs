/*
 * Stores a context-free grammar as an ordered list of productions, plus indexes built from it:
 * terminal, nonterminal and combined symbol sets, and a map from each head nonterminal to its
 * productions. AddProduction is the only path that fills these indexes; it ignores a production
 * already present and registers the head and every body symbol. Augment adds the production S' ->
 * S $ once. Clear resets every collection and re-augments if the grammar was augmented. Prune
 * finds the nonterminals that can be fully expanded, drops productions that need any other
 * nonterminal, and rebuilds through Clear and AddProduction.
 */
using System;
using System.Collections.Generic;

using Jalrelix.Utility;

namespace Jalrelix.Parsing
{
    [Serializable] public class Grammar
    {
        /// <summary>
        /// Shared static symbols, so every grammar refers to the same instances; Augment builds its
        /// production from StartSymbol and EOF.
        /// </summary>
        public static readonly INonterminalSymbol StartSymbol = new NonterminalSymbol("S");
        public static readonly INonterminalSymbol AugmentedStartSymbol = new NonterminalSymbol("S'");
        public static readonly ITerminalSymbol Epsilon = new TerminalSymbol("Epsilon");
        public static readonly ITerminalSymbol EOF = new TerminalSymbol("$");

        public Grammar()
        {
        }

        public void AddProduction(Production production)
        {
            if (production == null)
                throw new ArgumentNullException("production");
            // Adding a production that is already in m_productionSet is a no-op, so the list, set
            // and head map stay in step.
            if (m_productionSet.Contains(production))
                return;
            m_productions.Add(production);
            m_productionSet.Add(production);
            Set<Production> productionsSet = null;
            // The bucket for a head is created on its first production, so ProductionsWithHead
            // never finds an empty entry.
            m_nonterminalSymbolToProductions.TryGetValue(production.HeadNonterminalSymbol, out productionsSet);
            if (productionsSet == null)
            {
                productionsSet = new Set<Production>();
                m_nonterminalSymbolToProductions[production.HeadNonterminalSymbol] = productionsSet;
            }
            productionsSet.Add(production);
            // The head is registered before the body, and each body symbol is sent to the terminal
            // or nonterminal set by its runtime type.
            AddNonterminalSymbol(production.HeadNonterminalSymbol);
            foreach (IGrammarSymbol grammarSymbol in production.BodyGrammarSymbols)
                AddGrammarSymbol(grammarSymbol);
        }

        public Production AugmentedStartProduction { get { return m_augmentedStartProduction; } }

        public void Augment()
        {
            // Calling Augment a second time does nothing while the augmented production exists.
            if (m_augmentedStartProduction != null)
                return;
            m_augmentedStartProduction = new Production(
                AugmentedStartSymbol, new AugmentedProductionSemanticsBuilder(), 0); 
            m_augmentedStartProduction.AddGrammarSymbol(StartSymbol);
            m_augmentedStartProduction.AddGrammarSymbol(EOF);
            // Going through AddProduction registers S' as a nonterminal, EOF as a terminal, and
            // indexes the production under S'.
            AddProduction(m_augmentedStartProduction);
        }

        [Serializable] private class AugmentedProductionSemanticsBuilder
            : ISemanticsBuilder
        {
            public object Build(IList<object> args)
            {
                // The augmented body is S then $, so the first argument is the value built for S,
                // and it becomes the value of the whole parse.
                return args[0];
            }
        }

        protected virtual void AddGrammarSymbol(IGrammarSymbol grammarSymbol)
        {
            // A symbol that is neither a nonterminal nor a terminal is ignored.
            if (grammarSymbol is INonterminalSymbol)
                AddNonterminalSymbol(grammarSymbol as INonterminalSymbol);
            else if (grammarSymbol is ITerminalSymbol)
                AddTerminalSymbol(grammarSymbol as ITerminalSymbol);
        }

        protected virtual void AddNonterminalSymbol(INonterminalSymbol nonterminalSymbol)
        {
            // The check uses the combined set, so a symbol is recorded once in m_grammarSymbols
            // and in at most one of the two typed sets.
            if (m_grammarSymbols.Contains(nonterminalSymbol))
                return;
            m_grammarSymbols.Add(nonterminalSymbol);
            m_nonterminalSymbols.Add(nonterminalSymbol);
        }

        /// <summary>
        /// Returns false when the symbol was already known and true when it was added.
        /// </summary>
        protected virtual bool AddTerminalSymbol(ITerminalSymbol terminalSymbol)
        {
            if (m_grammarSymbols.Contains(terminalSymbol))
                return false;
            m_grammarSymbols.Add(terminalSymbol);
            m_terminalSymbols.Add(terminalSymbol);
            return true;
        }

        /// <summary>
        /// Example with S -&gt; a, S -&gt; A, A -&gt; A b: round one marks S expandable through S
        /// -&gt; a; round two finds only S again, so the loop stops. S -&gt; A and A -&gt; A b are
        /// then dropped, leaving S -&gt; a, and A and b disappear from the symbol sets.
        /// </summary>
        public void Prune()
        {
            Set<INonterminalSymbol> expandableNonterminals = new Set<INonterminalSymbol>();
            bool changed = true;
            while (changed)
            {
                Set<INonterminalSymbol> newExpandableNonterminals = new Set<INonterminalSymbol>();
                foreach (Production production in m_productions)
                {
                    if (!CanExpand(production, expandableNonterminals))
                        continue;
                    newExpandableNonterminals.Add(production.HeadNonterminalSymbol);
                }
                // The set only grows and the number of nonterminals is finite, so the loop ends
                // once a round adds nothing new.
                changed = !newExpandableNonterminals.IsSubsetOf(expandableNonterminals);
                expandableNonterminals.AddRange(newExpandableNonterminals);
            }
            Set<Production> prunableProductions = new Set<Production>();
            foreach (Production production in m_productions)
            {
                if (CanExpand(production, expandableNonterminals))
                    continue;
                prunableProductions.Add(production);
            }
            List<Production> left = new List<Production>();
            foreach (Production production in m_productions)
            {
                if (prunableProductions.Contains(production))
                    continue;
                left.Add(production); 
            }
            // Clearing and re-adding rebuilds every index, so symbols used only by dropped
            // productions are no longer listed.
            Clear();
            foreach (Production production in left)
                AddProduction(production);
        }

        public void Clear()
        {
            m_terminalSymbols = new Set<ITerminalSymbol>();
            m_nonterminalSymbols = new Set<INonterminalSymbol>();
            m_grammarSymbols = new Set<IGrammarSymbol>();
            m_nonterminalSymbolToProductions = new Dictionary<INonterminalSymbol, Set<Production>>();
            m_productions = new List<Production>();
            m_productionSet = new Set<Production>();
            // An augmented grammar stays augmented: a fresh S' -> S $ production is created and
            // added after the reset.
            if (m_augmentedStartProduction != null)
            {
                m_augmentedStartProduction = null;
                Augment();
            }
        }

        /// <summary>
        /// True when every nonterminal in the body is already in the set; terminals are skipped, so
        /// an empty body or an all-terminal body always qualifies.
        /// </summary>
        private bool CanExpand(Production production, Set<INonterminalSymbol> expandableNonterminals)
        {
            foreach (IGrammarSymbol grammarSymbol in production.BodyGrammarSymbols)
            {
                INonterminalSymbol nonterminalSymbol = grammarSymbol as INonterminalSymbol;
                if (nonterminalSymbol != null)
                    if (!expandableNonterminals.Contains(nonterminalSymbol))
                        return false;                    
            }
            return true;
        }

        /// <summary>
        /// For an unknown head this returns a new empty set rather than null; for a known head it
        /// returns the internal set itself.
        /// </summary>
        public IEnumerable<Production> ProductionsWithHead(INonterminalSymbol headNonterminalSymbol)
        {
            Set<Production> productions;
            m_nonterminalSymbolToProductions.TryGetValue(headNonterminalSymbol, out productions);
            if (productions != null)
                return productions;
            return new Set<Production>();
        }

        /// <summary>
        /// These return the live internal collections; Clear and Prune replace them, so references
        /// taken earlier keep the old contents.
        /// </summary>
        public IEnumerable<IGrammarSymbol> GrammarSymbols { get { return m_grammarSymbols; } }
        public IEnumerable<INonterminalSymbol> NonterminalSymbols { get { return m_nonterminalSymbols; } }
        public IEnumerable<ITerminalSymbol> TerminalSymbols { get { return m_terminalSymbols; } }
        public IEnumerable<Production> Productions { get { return m_productions; } }

        public override string ToString()
        {
            // Lists the productions in insertion order, one per line.
            return CollectionMethods.ToString(m_productions, "\n");
        }

        private Production m_augmentedStartProduction;

        //m_grammarSymbols = m_terminalSymbols union m_nonterminalSymbols 
        private Set<ITerminalSymbol> m_terminalSymbols = new Set<ITerminalSymbol>();
        private Set<INonterminalSymbol> m_nonterminalSymbols = new Set<INonterminalSymbol>();
        private Set<IGrammarSymbol> m_grammarSymbols = new Set<IGrammarSymbol>();

        /// <summary>
        /// The list keeps insertion order, while the set gives the membership test used to skip
        /// duplicate productions.
        /// </summary>
        private List<Production> m_productions = new List<Production>();
        private Set<Production> m_productionSet = new Set<Production>();

        /// <summary>
        /// Maps each head nonterminal to all of its productions, filled by AddProduction.
        /// </summary>
        private Dictionary<INonterminalSymbol, Set<Production>> m_nonterminalSymbolToProductions = new Dictionary<INonterminalSymbol, Set<Production>>();
    }
}

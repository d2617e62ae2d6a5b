/*
 * Builds and serves the tables of a table-driven shift-reduce parser for an augmented grammar,
 * leaving the item type and its closure, goto and action rules to a subclass. The constructor
 * first computes FIRST sets and then numbers terminals and nonterminals. Next it enumerates every
 * reachable item set as a numbered state, fills shift, reduce and accept sets per state and
 * terminal index, and finally builds a goto table per state and nonterminal index. A parser starts
 * in StartStateIndex and queries actions by state and terminal index. Every cell holds a set, so
 * conflicting actions are kept side by side rather than one replacing another.
 */
using System;
using System.Collections.Generic;

namespace Jalrelix.Parsing {

    [Serializable]
    public abstract class ParsingTables<Item, Items> : IParsingTables where Items : Utility.Set<Item> {

        private Grammar m_grammar;
        private int m_startStateIndex;

        /// <summary>
        /// Each list is indexed by state index and each dictionary by terminal index; a missing key
        /// means there is no action of that kind.
        /// </summary>
        private List<Dictionary<int, Utility.Set<ShiftAction>>> m_stateIndexAndTerminalIndexToShiftActions;
        private List<Dictionary<int, Utility.Set<ReduceAction>>> m_stateIndexAndTerminalIndexToReduceActions;
        private List<Dictionary<int, Utility.Set<AcceptAction>>> m_stateIndexAndTerminalIndexToAcceptActions;
        /// <summary>
        /// Indexed by state and then by nonterminal index, giving the state to enter after a
        /// reduction to that nonterminal.
        /// </summary>
        private List<Dictionary<int, int>> m_stateIndexAndNonterminalIndexToGotoStateIndex;

        protected abstract Items CreateItems();
        protected abstract Item StartItem();

        /// <summary>
        /// Closure grows the given set in place, while GoTo returns a new, closed set. States are
        /// found by dictionary lookup, so two item sets with the same items must compare equal.
        /// </summary>
        public abstract void Closure(Items items);
        public abstract Items GoTo(Items items, IGrammarSymbol X);

        protected abstract void AddActions(Items items);

        /// <summary>
        /// All building happens here, so a constructed instance is complete. The subclass overrides
        /// run from this constructor, before the subclass's own constructor body.
        /// </summary>
        public ParsingTables(Grammar grammar) {
            if (grammar == null) {
                throw new ArgumentNullException("grammar");
            }
            if (grammar.AugmentedStartProduction == null) {
                throw new ArgumentException("Grammar has to be augmented. Call Grammar.Augment() before attempting to construct a parser");
            }
            m_grammar = grammar;
            ComputeFirst();
            BuildTables();
        }

        /// <summary>
        /// Field initializers run before the constructor body, so these maps exist by the time
        /// ComputeFirst and BuildTables start.
        /// </summary>
        private Dictionary<INonterminalSymbol, Utility.Set<ITerminalSymbol>> m_first = new Dictionary<INonterminalSymbol, Utility.Set<ITerminalSymbol>>();
        private Dictionary<ITerminalSymbol, int> m_terminalSymbolToTerminalIndex = new Dictionary<ITerminalSymbol, int>();
        private Dictionary<int, ITerminalSymbol> m_terminalIndexToTerminalSymbol = new Dictionary<int, ITerminalSymbol>();
        private Dictionary<INonterminalSymbol, int> m_nonterminalSymbolToNonterminalIndex = new Dictionary<INonterminalSymbol, int>();
        private Dictionary<Items, int> m_itemsToStateIndex = new Dictionary<Items, int>();

        /// <summary>
        /// Fixed-point loop: every nonterminal starts with an empty set, and each pass merges FIRST
        /// of every production body into its head's set until a pass adds nothing. Example: with B
        /// -&gt; (empty) and A -&gt; B c, if A comes first, its first pass sees FIRST(B) empty and
        /// adds nothing. B then gets {epsilon}, and the next pass gives A {c}.
        /// </summary>
        private void ComputeFirst() {
            foreach (INonterminalSymbol nonterminalSymbol in m_grammar.NonterminalSymbols) {
                m_first[nonterminalSymbol] = new Utility.Set<ITerminalSymbol>();
            }
            bool hasClosuresChanged = false;
            do {
                hasClosuresChanged = false;
                foreach (Production production in m_grammar.Productions) {
                    Utility.Set<ITerminalSymbol> first = First(production.BodyGrammarSymbols);
                    if (!first.IsSubsetOf(m_first[production.HeadNonterminalSymbol])) {
                        hasClosuresChanged = true;
                        m_first[production.HeadNonterminalSymbol] = Utility.CollectionMethods.Union(m_first[production.HeadNonterminalSymbol], first);
                    }
                }
            }
            while (hasClosuresChanged);
        }

        /// <summary>
        /// The order matters: symbol indices must exist before any action is added, and state
        /// numbers must exist before any action or goto entry names a state.
        /// </summary>
        private void BuildTables() {
            BuildSymbolDirectories();
            BuildStateDirectory();
            BuildActionTable();
            BuildGotoTable();
        }

        private void BuildSymbolDirectories() {
            int terminalIndex = 0;
            foreach (ITerminalSymbol terminalSymbol in m_grammar.TerminalSymbols) {
                m_terminalSymbolToTerminalIndex[terminalSymbol] = terminalIndex;
                m_terminalIndexToTerminalSymbol[terminalIndex] = terminalSymbol;
                ++terminalIndex;
            }
            int nonterminalIndex = 0;
            foreach (INonterminalSymbol nonterminalSymbol in m_grammar.NonterminalSymbols) {
                m_nonterminalSymbolToNonterminalIndex[nonterminalSymbol] = nonterminalIndex;
                ++nonterminalIndex;
            }
        }

        /// <summary>
        /// States are numbered in the enumeration order of the set AllItems returns. The start set
        /// is rebuilt and found by equality to get its number.
        /// </summary>
        private void BuildStateDirectory() {
            Utility.Set<Items> allItems = AllItems();
            int stateIndex = 0;
            foreach (Items items in allItems) {
                m_itemsToStateIndex[items] = stateIndex;
                ++stateIndex;
            }
            Items startItems = StartItems();
            m_startStateIndex = m_itemsToStateIndex[startItems];
        }

        private Items StartItems() {
            Items items = CreateItems();
            items.Add(StartItem());
            Closure(items);
            return items;
        }

        /// <summary>
        /// Each action table first gets one empty dictionary per state, so AddParserAction can
        /// index any state directly.
        /// </summary>
        private void BuildActionTable() {
            m_stateIndexAndTerminalIndexToShiftActions = new List<Dictionary<int, Utility.Set<ShiftAction>>>(m_itemsToStateIndex.Count);
            InitializeActionTable<ShiftAction>(m_stateIndexAndTerminalIndexToShiftActions);

            m_stateIndexAndTerminalIndexToReduceActions = new List<Dictionary<int, Utility.Set<ReduceAction>>>(m_itemsToStateIndex.Count);
            InitializeActionTable<ReduceAction>(m_stateIndexAndTerminalIndexToReduceActions);

            m_stateIndexAndTerminalIndexToAcceptActions = new List<Dictionary<int, Utility.Set<AcceptAction>>>(m_itemsToStateIndex.Count);
            InitializeActionTable<AcceptAction>(m_stateIndexAndTerminalIndexToAcceptActions);

            IEnumerable<Items> allItems = m_itemsToStateIndex.Keys;
            foreach (Items items in allItems) {
                AddActions(items);
            }
        }

        private void InitializeActionTable<Action>(List<Dictionary<int, Utility.Set<Action>>> stateIndexAndTerminalIndexToActions) {
            foreach (Items items in m_itemsToStateIndex.Keys) {
                stateIndexAndTerminalIndexToActions.Add(new Dictionary<int, Utility.Set<Action>>());
            }
        }

        protected void AddAcceptAction(Items items, ITerminalSymbol terminalSymbol) {
            AcceptAction acceptAction = new AcceptAction();
            AddParserAction(m_stateIndexAndTerminalIndexToAcceptActions, items, terminalSymbol, acceptAction);
        }

        protected void AddReduceAction(Items items, ITerminalSymbol terminalSymbol, Production production) {
            int nonterminalIndex = m_nonterminalSymbolToNonterminalIndex[production.HeadNonterminalSymbol];
            ReduceAction reduceAction = new ReduceAction(production, nonterminalIndex);
            AddParserAction(m_stateIndexAndTerminalIndexToReduceActions, items, terminalSymbol, reduceAction);
        }

        /// <summary>
        /// Throws KeyNotFoundException if gotoItems is not one of the enumerated states.
        /// </summary>
        protected void AddShiftAction(Items items, ITerminalSymbol terminalSymbol, Items gotoItems) {
            int gotoStateIndex = m_itemsToStateIndex[gotoItems];
            ShiftAction shiftAction = new ShiftAction(gotoStateIndex);
            AddParserAction(m_stateIndexAndTerminalIndexToShiftActions, items, terminalSymbol, shiftAction);
        }

        /// <summary>
        /// The cell's set is created on first use. A second, different action for the same cell is
        /// added alongside the first, recording a conflict instead of overwriting it.
        /// </summary>
        private void AddParserAction<Action>(List<Dictionary<int, Utility.Set<Action>>> stateIndexAndTerminalIndexToActions, Items items, ITerminalSymbol terminalSymbol, Action action) {
            int stateIndex = m_itemsToStateIndex[items];
            int terminalIndex = m_terminalSymbolToTerminalIndex[terminalSymbol];
            Utility.Set<Action> list = null;
            if (stateIndexAndTerminalIndexToActions[stateIndex].ContainsKey(terminalIndex)) {
                list = stateIndexAndTerminalIndexToActions[stateIndex][terminalIndex];
            } else {
                list = new Utility.Set<Action>();
                stateIndexAndTerminalIndexToActions[stateIndex][terminalIndex] = list;
            }
            list.Add(action);
        }

        /// <summary>
        /// Computes GoTo on every nonterminal for every state. Only non-empty results get an entry,
        /// so a missing entry means no transition.
        /// </summary>
        private void BuildGotoTable() {
            m_stateIndexAndNonterminalIndexToGotoStateIndex = new List<Dictionary<int, int>>(m_itemsToStateIndex.Count);
            foreach (Items items in m_itemsToStateIndex.Keys) {
                m_stateIndexAndNonterminalIndexToGotoStateIndex.Add(new Dictionary<int, int>());
            }
            foreach (Items items in m_itemsToStateIndex.Keys) {
                int stateIndex = m_itemsToStateIndex[items];
                foreach (INonterminalSymbol nonterminalSymbol in m_grammar.NonterminalSymbols) {
                    int nonterminalIndex = m_nonterminalSymbolToNonterminalIndex[nonterminalSymbol];
                    Items gotoItems = GoTo(items, nonterminalSymbol);
                    if (!gotoItems.IsEmpty) {
                        int stateIndex2 = m_itemsToStateIndex[gotoItems];
                        m_stateIndexAndNonterminalIndexToGotoStateIndex[stateIndex][nonterminalIndex] = stateIndex2;
                    }
                }
            }
        }

        /// <summary>
        /// Worklist enumeration of all states. Starting from the closed start set, each round
        /// applies GoTo, on every grammar symbol except EOF, to the sets found in the previous
        /// round. Only results not seen before are kept, and the loop stops when a round finds
        /// none. EOF is skipped here, matching AddActions, which never shifts it.
        /// </summary>
        public Utility.Set<Items> AllItems() {
            Utility.Set<Items> allItems = new Utility.Set<Items>();
            Utility.Set<Items> addedItems = new Utility.Set<Items>();
            Items startItems = StartItems();
            addedItems.Add(startItems);
            while (!addedItems.IsEmpty) {
                allItems.AddRange(addedItems);
                Utility.Set<Items> goToItems = new Utility.Set<Items>();
                foreach (Items items in addedItems) {
                    foreach (IGrammarSymbol grammarSymbol in m_grammar.GrammarSymbols) {
                        if (object.Equals(grammarSymbol, Grammar.EOF)) {
                            continue;
                        }
                        Items gotoItems = GoTo(items, grammarSymbol);
                        if (!gotoItems.IsEmpty && !allItems.Contains(gotoItems) && !goToItems.Contains(gotoItems)) {
                            goToItems.Add(gotoItems);
                        }
                    }
                }
                addedItems = goToItems;
            }
            return allItems;
        }

        public Grammar Grammar {
            get {
                return m_grammar;
            }
        }

        public IEnumerable<ITerminalSymbol> TerminalSymbols {
            get {
                return m_grammar.TerminalSymbols;
            }
        }

        public int StartStateIndex {
            get {
                return m_startStateIndex;
            }
        }

        public int TerminalIndex(ITerminalSymbol terminalSymbol) {
            return m_terminalSymbolToTerminalIndex[terminalSymbol];
        }

        public ITerminalSymbol TerminalSymbol(int terminalIndex) {
            return m_terminalIndexToTerminalSymbol[terminalIndex];
        }

        public IEnumerable<ShiftAction> ShiftActions(int stateIndex, int terminalIndex) {
            return ParserActions(m_stateIndexAndTerminalIndexToShiftActions, stateIndex, terminalIndex);
        }
        
        public IEnumerable<ReduceAction> ReduceActions(int stateIndex, int terminalIndex) {
            return ParserActions(m_stateIndexAndTerminalIndexToReduceActions, stateIndex, terminalIndex);
        }

        public IEnumerable<AcceptAction> AcceptActions(int stateIndex, int terminalIndex) {
            return ParserActions(m_stateIndexAndTerminalIndexToAcceptActions, stateIndex, terminalIndex);
        }

        /// <summary>
        /// Returns null, not an empty set, when the cell has no action, so callers of ShiftActions,
        /// ReduceActions and AcceptActions must check for null.
        /// </summary>
        private Utility.Set<Action> ParserActions<Action>(List<Dictionary<int, Utility.Set<Action>>> stateIndexAndTerminalIndexToActions, int stateIndex, int terminalIndex) {
            Utility.Set<Action> actions = null;
            stateIndexAndTerminalIndexToActions[stateIndex].TryGetValue(terminalIndex, out actions);
            return actions;
        }

        /// <summary>
        /// Throws KeyNotFoundException when the state has no goto on that nonterminal.
        /// </summary>
        public int GotoStateIndex(int stateIndex, int nonterminalIndex) {
            return m_stateIndexAndNonterminalIndexToGotoStateIndex[stateIndex][nonterminalIndex];
        }

        /// <summary>
        /// Reads the set computed in the constructor; throws ArgumentException for a nonterminal
        /// the grammar did not list.
        /// </summary>
        public Utility.Set<ITerminalSymbol> First(INonterminalSymbol nonterminalSymbol) {
            if (!m_first.ContainsKey(nonterminalSymbol)) {
                throw new ArgumentException("The nonterminal symbol is not known to this grammar.");
            }
            return m_first[nonterminalSymbol];
        }

        /// <summary>
        /// FIRST of a symbol sequence. A terminal ends the scan and adds itself. A nonterminal adds
        /// its FIRST set minus epsilon, and the scan continues only if that set contains epsilon.
        /// Epsilon is added only when every symbol can vanish, which includes the empty sequence.
        /// For [B, c] with FIRST(B) = {b, epsilon}, the result is {b, c}.
        /// </summary>
        public Utility.Set<ITerminalSymbol> First(IList<IGrammarSymbol> grammarSymbols) {
            if (grammarSymbols == null) {
                throw new ArgumentNullException("grammarSymbols");
            }
            Utility.Set<ITerminalSymbol> result = new Utility.Set<ITerminalSymbol>();
            foreach (IGrammarSymbol grammarSymbol in grammarSymbols) {
                ITerminalSymbol terminalSymbol = grammarSymbol as ITerminalSymbol;
                if (terminalSymbol != null) {
                    result.Add(terminalSymbol);
                    return result;
                }
                INonterminalSymbol nonterminalSymbol = grammarSymbol as INonterminalSymbol;
                if (!m_first.ContainsKey(nonterminalSymbol)) {
                    throw new ArgumentException("The grammar symbols contains a nonterminal that is not known to this grammar.");
                }
                Utility.Set<ITerminalSymbol> firstOfNonterminal = m_first[nonterminalSymbol];
                Utility.Set<ITerminalSymbol> firstWithoutEpsilon = Utility.CollectionMethods.Subtract(firstOfNonterminal, Grammar.Epsilon);
                result.AddRange(firstWithoutEpsilon);
                if (!firstOfNonterminal.Contains(Grammar.Epsilon)) {
                    return result;
                }
            }
            result.Add(Grammar.Epsilon);
            return result;
        }
    }
}

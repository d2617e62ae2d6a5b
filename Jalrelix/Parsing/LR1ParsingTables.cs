/*
 * Builds canonical LR(1) tables by supplying the item-set operations that ParsingTables calls
 * while it enumerates states. The start item is the augmented start production with the dot at 0
 * and EOF as lookahead. Closure and GoTo derive every state from that item, and AddActions fills
 * each state's shift, reduce and accept entries, calling GoTo again to find shift targets.
 */
using System;

namespace Jalrelix.Parsing {
    
    [Serializable]
    public class LR1ParsingTables : ParsingTables<LR1Item, LR1Items> {
        
        public LR1ParsingTables(Grammar grammar) : base(grammar) {}

        protected override LR1Items CreateItems() {
            return new LR1Items();
        }

        protected override LR1Item StartItem() {
            return new LR1Item(Grammar.AugmentedStartProduction, 0, Grammar.EOF);
        }

        /// <summary>
        /// Repeats passes until one adds nothing. For each item A -&gt; x . B y with lookahead a,
        /// every production B -&gt; g yields items B -&gt; . g, one for each terminal in FIRST(y
        /// a). New items are gathered separately and merged after each pass.
        /// </summary>
        public override void Closure(LR1Items lr1Items) {
            bool hasClosureChanged;
            do {
                hasClosureChanged = false;
                LR1Items newClosureItems = new LR1Items();
                foreach (LR1Item item in lr1Items) {
                    INonterminalSymbol nonterminalSymbol = item.AfterDotNonterminalSymbol;
                    if (nonterminalSymbol != null) {
                        foreach (Production production in Grammar.ProductionsWithHead(nonterminalSymbol)) {
                            System.Collections.Generic.List<IGrammarSymbol> v = item.AfterDotAndNonterminalSymbol;
                            // Because the list ends with the lookahead terminal, First stops there
                            // at the latest. The lookahead is therefore passed down exactly when y
                            // can derive the empty string.
                            v.Add(item.LookaheadTerminalSymbol);
                            Utility.Set<ITerminalSymbol> w = First(v);
                            foreach (ITerminalSymbol terminalSymbol in w) {
                                LR1Item newClosureItem = new LR1Item(production, 0, terminalSymbol);
                                if (!lr1Items.Contains(newClosureItem)) {
                                    newClosureItems.Add(newClosureItem);
                                    hasClosureChanged = true;
                                }
                            }
                        }
                    }
                }
                lr1Items.AddRange(newClosureItems);
            }
            while (hasClosureChanged);
        }

        /// <summary>
        /// Returns an empty set when no item has X after its dot; callers test IsEmpty to learn
        /// that no transition exists.
        /// </summary>
        public override LR1Items GoTo(LR1Items lr1Items, IGrammarSymbol X) {
            LR1Items goToItems = new LR1Items();
            foreach (LR1Item item in lr1Items) {
                if (object.Equals(item.AfterDotGrammarSymbol, X)) {
                    goToItems.Add(new LR1Item(item.Production, item.DotIndex + 1, item.LookaheadTerminalSymbol));
                }
            }
            Closure(goToItems);
            return goToItems;
        }

        protected override void AddActions(LR1Items lr1Items) {
            foreach (LR1Item item in lr1Items) {
                ITerminalSymbol terminalSymbol = null;
                IGrammarSymbol grammarSymbol = item.AfterDotGrammarSymbol;
                if ((grammarSymbol as ITerminalSymbol) != null && grammarSymbol != Grammar.EOF) {
                    terminalSymbol = grammarSymbol as ITerminalSymbol;
                    LR1Items gotoItems = GoTo(lr1Items, terminalSymbol);
                    if (!gotoItems.IsEmpty) {
                        AddShiftAction(lr1Items, terminalSymbol, gotoItems);
                    } 
                }
                // Reduce entries go only under the item's own lookahead. The augmented start
                // production is never reduced; its completed item yields the accept entry below
                // instead.
                if (item.DotIndex == item.Production.BodyGrammarSymbols.Count && item.Production.HeadNonterminalSymbol != Grammar.AugmentedStartSymbol) {
                    terminalSymbol = item.LookaheadTerminalSymbol;
                    Production production = item.Production;
                    AddReduceAction(lr1Items, terminalSymbol, production);
                }
                if (item.Production.Equals(Grammar.AugmentedStartProduction) && item.DotIndex == 1 && item.LookaheadTerminalSymbol.Equals(Grammar.EOF)) {
                    terminalSymbol = item.LookaheadTerminalSymbol;
                    AddAcceptAction(lr1Items, terminalSymbol);
                }
            }
        }
    }
}

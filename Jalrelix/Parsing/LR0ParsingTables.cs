/*
 * Builds LR(0) parsing tables by supplying the generic ParsingTables base with item creation, a
 * start item, closure, goto and action filling. Closure keeps adding dot-at-start items for the
 * nonterminal after each dot until a pass adds nothing. GoTo advances the dot over one symbol and
 * closes the result. AddActions calls GoTo to find shift targets, records reduces for completed
 * items and records accept under EOF.
 */
using System;

namespace Jalrelix.Parsing {
    
    /// <summary>
    /// LR(0) tables: items carry no lookahead.
    /// </summary>
    [Serializable]
    public class LR0ParsingTables : ParsingTables<LR0Item, LR0Items> {

        public LR0ParsingTables(Grammar grammar) : base(grammar) {}

        protected override LR0Items CreateItems() {
            return new LR0Items();
        }

        protected override LR0Item StartItem() {
            // The dot at 0 places it before the first body symbol of the augmented start
            // production.
            return new LR0Item(Grammar.AugmentedStartProduction, 0);
        }

        /// <summary>
        /// Same fixed-point closure as LR(1) without lookaheads; new items are collected and added
        /// after each pass.
        /// </summary>
        public override void Closure(LR0Items lr0Items) {
            bool hasClosureChanged;
            do {
                hasClosureChanged = false;
                LR0Items newClosureItems = new LR0Items();
                foreach (LR0Item item in lr0Items) {
                    // A null here means no nonterminal follows the dot, so this item expands to
                    // nothing.
                    INonterminalSymbol nonterminalSymbol = item.AfterDotNonterminalSymbol;
                    if (nonterminalSymbol != null) {
                        foreach (Production production in Grammar.ProductionsWithHead(nonterminalSymbol)) {
                            LR0Item newClosureItem = new LR0Item(production, 0);
                            // Testing against the current set stops items already present from
                            // being re-added, so a pass with nothing new ends the loop.
                            if (!lr0Items.Contains(newClosureItem)) {
                                newClosureItems.Add(newClosureItem);
                                hasClosureChanged = true;
                            }
                        }
                    }
                }
                // New items are added only after the pass, so the set is not changed while it is
                // being enumerated.
                lr0Items.AddRange(newClosureItems);
            }
            while (hasClosureChanged);
        }

        public override LR0Items GoTo(LR0Items lr0Items, IGrammarSymbol X) {
            System.Collections.Generic.List<LR0Item> goodItems = lr0Items.GetItemsWithAfterDotGrammarSymbol(X);
            // Returns the shared empty set; callers must only test IsEmpty and not add to it.
            if (goodItems.Count == 0) {
                return LR0Items.GetEmpty();
            }
            LR0Items goToItems = new LR0Items();
            foreach (LR0Item item in goodItems) {
                // For example, an item with dot 1 before X becomes the same production with dot 2.
                goToItems.Add(new LR0Item(item.Production, item.DotIndex + 1));
            }
            Closure(goToItems);
            return goToItems;
        }

        protected override void AddActions(LR0Items lr0Items) {
            foreach (LR0Item item in lr0Items) {
                ITerminalSymbol terminalSymbol = null;
                IGrammarSymbol grammarSymbol = item.AfterDotGrammarSymbol;
                // EOF is never shifted; it only takes the accept action below.
                if ((grammarSymbol as ITerminalSymbol) != null && grammarSymbol != Grammar.EOF) {
                    terminalSymbol = grammarSymbol as ITerminalSymbol;
                    LR0Items gotoItems = GoTo(lr0Items, terminalSymbol);
                    if (!gotoItems.IsEmpty) {
                        AddShiftAction(lr0Items, terminalSymbol, gotoItems);
                    } 
                }
                // Every reduce is recorded under each terminal, EOF included, as LR(0) uses no
                // lookahead.
                if (item.DotIndex == item.Production.BodyGrammarSymbols.Count && item.Production.HeadNonterminalSymbol != Grammar.AugmentedStartSymbol) {
                    Production production = item.Production;
                    foreach (ITerminalSymbol reduceTerminal in Grammar.TerminalSymbols) {
                        AddReduceAction(lr0Items, reduceTerminal, production);
                    }
                }
                // Dot index 1 means the start nonterminal has been fully recognised, as in S' -> S
                // followed by the dot.
                if (item.Production == Grammar.AugmentedStartProduction && item.DotIndex == 1) {
                    AddAcceptAction(lr0Items, Grammar.EOF);
                }
            }
        }
    }
}

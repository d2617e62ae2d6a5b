/*
 * A set of LR(0) items that also indexes each item under the grammar symbol right after its dot,
 * so callers can fetch the items that move on a given symbol without scanning the whole set. Add,
 * AddRange and Clear keep that index in step with the underlying set.
 */
using System;
using System.Collections.Generic;

namespace Jalrelix.Parsing {

    [Serializable]
    public class LR0Items : Utility.Set<LR0Item> {

        private static List<LR0Item> m_empty = new List<LR0Item>();
        private static LR0Items m_emtpy = new LR0Items();

        private Dictionary<IGrammarSymbol, List<LR0Item>> m_afterDotSymbolToItems;

        public LR0Items()
            : base() {
            m_afterDotSymbolToItems = new Dictionary<IGrammarSymbol, List<LR0Item>>();
        }

        /// <summary>
        /// Only newly added items are indexed, so a duplicate is never listed twice. An item with
        /// its dot at the end has no after-dot symbol, so it is kept in the set but left out of the
        /// index.
        /// </summary>
        public override bool Add(LR0Item item) {
            bool wasAdded = base.Add(item);
            if (!wasAdded) {
                return false;
            }
            IGrammarSymbol afterDotGrammarSymbol = item.AfterDotGrammarSymbol;
            if (afterDotGrammarSymbol != null) {
                List<LR0Item> items = null;
                m_afterDotSymbolToItems.TryGetValue(afterDotGrammarSymbol, out items);
                if (items == null) {
                    items = new List<LR0Item>();
                    m_afterDotSymbolToItems[afterDotGrammarSymbol] = items;
                }                
                items.Add(item);
            }
            return true;
        }

        public override bool AddRange(IEnumerable<LR0Item> items) {
            bool hasChanged = false;
            foreach (LR0Item item in items) {
                hasChanged |= Add(item);
            }
            return hasChanged;
        }

        public override void Clear() {
            base.Clear();
            m_afterDotSymbolToItems.Clear();
        }

        public List<LR0Item> GetItemsWithAfterDotGrammarSymbol(IGrammarSymbol grammarSymbol) {
            List<LR0Item> items = null;
            m_afterDotSymbolToItems.TryGetValue(grammarSymbol, out items);
            if (items != null) {
                    return items;
            }
            // Returns the shared empty list rather than null, so callers can iterate directly.
            // Every lookup miss returns this same instance, so callers must not add to it.
            return m_empty;
        }

        public static LR0Items GetEmpty() {
            return m_emtpy;
        }
    }
}

/*
 * A named grammar symbol marked as terminal, equal only to other TerminalSymbols.
 */
using System;
using Jalrelix.Utility;

namespace Jalrelix.Parsing {
    
    [Serializable]
    public class TerminalSymbol : GrammarSymbol, ITerminalSymbol {

        public TerminalSymbol(string name) : base(name) {
        }
    }
}

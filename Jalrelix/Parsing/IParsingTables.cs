using System.Collections.Generic;

namespace Jalrelix.Parsing
{
    // Interface for the object containing parsing tables
    public interface IParsingTables
    {
        /// <summary>
        /// This is the grammar the tables were built from.
        /// </summary>
        Grammar Grammar { get; }

        // Enumeration of reachable terminal symbols
        IEnumerable<ITerminalSymbol> TerminalSymbols { get; }

        // Initial state
        int StartStateIndex { get; }

        // 0-based Index of given terminal symbol in table, or -1 if not found
        int TerminalIndex(ITerminalSymbol terminalSymbol);

        // Terminal symbol at (indexed) position
        ITerminalSymbol TerminalSymbol(int terminalIndex);

        // Possible shift actions given current state and input symbol
        IEnumerable<ShiftAction> ShiftActions(int stateIndex, int terminalIndex);

        // Possible reduce actions given current state and input symbol
        IEnumerable<ReduceAction> ReduceActions(int stateIndex, int terminalIndex);

        // Possible accept actions given current state and input symbol
        IEnumerable<AcceptAction> AcceptActions(int stateIndex, int terminalIndex);

        // Goto action given current state and  nonterminal (0-based) index
        int GotoStateIndex(int stateIndex, int nonterminalIndex);
    }
}

using System.Collections.Generic;

namespace Jalrelix.Parsing
{
    // Possible states of a parsing system.  A parsing state is a list of
    // parser stacks
    public class ParserState : List<ParserStack>
    {
        internal ParserState()
            {}

        // Combine a sequence of states into one
        private ParserState CombineStates
        (
            IEnumerable<ParserState> states
        )
        {
            // States are joined in the given order and duplicates are kept. An empty sequence
            // yields an empty state.
            ParserState rval = new ParserState();
            foreach (ParserState state in states)
                rval.AddRange(state);
            return rval;
        }
    }
}

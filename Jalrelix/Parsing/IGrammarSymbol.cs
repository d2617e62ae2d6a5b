namespace Jalrelix.Parsing
{
    /// <summary>
    /// Marker of a symbol of a grammar: terminals and nonterminals share no member beyond object's.
    /// </summary>
    public interface IGrammarSymbol
    {
    }

    /// <summary>
    /// Marker of a terminal symbol, the kind a token carries.
    /// </summary>
    public interface ITerminalSymbol : IGrammarSymbol
    {
    }

    /// <summary>
    /// Marker of a nonterminal symbol, the left side of a production.
    /// </summary>
    public interface INonterminalSymbol : IGrammarSymbol
    {
    }
}

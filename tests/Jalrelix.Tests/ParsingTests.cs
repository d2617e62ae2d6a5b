using System.Collections.Generic;
using System.Linq;
using Jalrelix.Parsing;
using Jalrelix.Utility;
using Xunit;

namespace Jalrelix.Tests
{
    /// <summary>
    /// The LR(1) parser of 015 on a small left-recursive grammar: S -> E ; E -> E + n | n,
    /// whose semantics sum the numbers.
    /// </summary>
    public class ParsingTests
    {
        private class Sum : ISemanticsBuilder
        {
            public object Build(IList<object> args)
            {
                return args.Count == 1 ? args[0] : (object)((int)args[0] + (int)args[2]);
            }
        }

        private static readonly ITerminalSymbol Number = new TerminalSymbol("n");
        private static readonly ITerminalSymbol Plus = new TerminalSymbol("+");

        private static Parser CreateParser()
        {
            INonterminalSymbol e = new NonterminalSymbol("E");
            Grammar grammar = new Grammar();
            Production start = new Production(Grammar.StartSymbol, new Sum(), 0);
            start.AddGrammarSymbol(e);
            Production sum = new Production(e, new Sum(), 0);
            sum.AddGrammarSymbol(e);
            sum.AddGrammarSymbol(Plus);
            sum.AddGrammarSymbol(Number);
            Production one = new Production(e, new Sum(), 0);
            one.AddGrammarSymbol(Number);
            grammar.AddProduction(start);
            grammar.AddProduction(sum);
            grammar.AddProduction(one);
            grammar.Augment();
            return new Parser(new LR1ParsingTables(grammar));
        }

        private static List<Token> Tokens(Parser parser, params object[] values)
        {
            return values.Select(v => parser.Token(v is int ? Number : Plus, v)).ToList();
        }

        [Fact]
        public void ParsesLeftRecursiveSumAndBuildsItsSemantics()
        {
            Parser parser = CreateParser();
            ParserResult result = parser.FirstParse(Tokens(parser, 1, "+", 2, "+", 39));
            Assert.NotNull(result);
            Assert.Equal(42, result.Object);
        }

        [Fact]
        public void RejectsIncompleteSentenceAndOffersWhatMayFollow()
        {
            Parser parser = CreateParser();
            Assert.Null(parser.FirstParse(Tokens(parser, 1, "+")));
            Assert.Empty(parser.Parse(Tokens(parser, 1, 2)));

            ParserState afterNumber = parser.Steps(parser.StartState(), Tokens(parser, 1));
            Assert.True(parser.IsCompleteParse(afterNumber));
            List<Token> follow = parser.FollowTokens(afterNumber, parser.DefaultFollowTokens(null));
            Assert.Equal(new[] { "+" }, follow.Select(t => t.TerminalSymbol.ToString()).Where(s => s != "$").ToArray());
        }
    }
}

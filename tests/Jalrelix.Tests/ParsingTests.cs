/*
 * Builds LR(1) parsers for two small grammars and checks the values they build, the reductions
 * they choose and the input they reject. Productions are added first, then `Augment` is called,
 * and only then are `LR1ParsingTables` and the `Parser` built. Each production carries a semantics
 * builder that combines the values of its body symbols into the value of its head. Tokens come
 * from `parser.Token` with the shared terminal symbols, so they match the grammar's terminals.
 */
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
        /// <summary>
        /// Passes up the value of a one-symbol body. For E + n it adds `args[0]` and `args[2]`,
        /// skipping the "+" in `args[1]`. For 1 + 2 + 39 that gives 1, then 3, then 42.
        /// </summary>
        private class Sum : ISemanticsBuilder
        {
            public object Build(IList<object> args)
            {
                return args.Count == 1 ? args[0] : (object)((int)args[0] + (int)args[2]);
            }
        }

        /// <summary>
        /// These static terminals are shared by the grammar and by `Tokens`, so the tokens name the
        /// same symbols the tables use.
        /// </summary>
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
            // An int becomes an n token that carries the number, and any other value becomes a "+"
            // token.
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

        /// <summary>
        /// A one-symbol body yields the fixed name, A or B. A two-symbol start body joins the child
        /// values with a space, for example "A" and the token value "x" give "A x".
        /// </summary>
        private class Name : ISemanticsBuilder
        {
            private readonly string m_name;

            public Name(string name)
            {
                m_name = name;
            }

            public object Build(IList<object> args)
            {
                return args.Count == 1 ? m_name : args[0] + " " + args[1];
            }
        }

        [Fact]
        public void ReducesByTheLookaheadToken()
        {
            // S -> A x | B y ; A -> n ; B -> n : which reduction of n applies depends on the next token.
            ITerminalSymbol x = new TerminalSymbol("x");
            ITerminalSymbol y = new TerminalSymbol("y");
            INonterminalSymbol a = new NonterminalSymbol("A");
            INonterminalSymbol b = new NonterminalSymbol("B");
            Grammar grammar = new Grammar();
            foreach (IGrammarSymbol[] body in new[] { new IGrammarSymbol[] { a, x }, new IGrammarSymbol[] { b, y } })
            {
                Production production = new Production(Grammar.StartSymbol, new Name(null), 0);
                production.AddGrammarSymbol(body[0]);
                production.AddGrammarSymbol(body[1]);
                grammar.AddProduction(production);
            }
            Production toA = new Production(a, new Name("A"), 0);
            toA.AddGrammarSymbol(Number);
            Production toB = new Production(b, new Name("B"), 0);
            toB.AddGrammarSymbol(Number);
            grammar.AddProduction(toA);
            grammar.AddProduction(toB);
            grammar.Augment();
            Parser parser = new Parser(new LR1ParsingTables(grammar));

            // After n the parser must choose between A -> n and B -> n by the next token.
            // Reversing the order of the two checks would show a parser that guessed.
            Assert.Equal("B y", parser.FirstParse(new[] { parser.Token(Number, 1), parser.Token(y, "y") }).Object);
            Assert.Equal("A x", parser.FirstParse(new[] { parser.Token(Number, 1), parser.Token(x, "x") }).Object);
        }

        [Fact]
        public void RejectsIncompleteSentenceAndOffersWhatMayFollow()
        {
            Parser parser = CreateParser();
            // "1 +" stops before the last number, so there is no first parse. "1 2" lacks the "+",
            // so `Parse` yields nothing.
            Assert.Null(parser.FirstParse(Tokens(parser, 1, "+")));
            Assert.Empty(parser.Parse(Tokens(parser, 1, 2)));

            // After a single n the sentence is already complete through E -> n. Dropping "$" from
            // the follow tokens leaves only "+".
            ParserState afterNumber = parser.Steps(parser.StartState(), Tokens(parser, 1));
            Assert.True(parser.IsCompleteParse(afterNumber));
            List<Token> follow = parser.FollowTokens(afterNumber, parser.DefaultFollowTokens(null));
            Assert.Equal(new[] { "+" }, follow.Select(t => t.TerminalSymbol.ToString()).Where(s => s != "$").ToArray());
        }
    }
}

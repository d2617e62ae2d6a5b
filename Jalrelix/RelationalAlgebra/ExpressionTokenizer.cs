/*
 * Turns an expression string into a flat token list and parses it, by recursive descent, into an
 * Expression tree. The syntax is prefix: a quoted string or a number becomes a Constant, a
 * bracketed name becomes a Column, and a parenthesised group holds an operator name followed by
 * its arguments, as in (EqualTo [a] 1). ExpressionParser.Parse tokenizes once and then consumes
 * the returned list from the front. Both classes share a static logger that their constructors
 * fill in on first use.
 */
using System;
using System.Collections.Generic;
using Jalrelix.Utility;

namespace Jalrelix.RelationalAlgebra
{
    public enum ExpressionTokenTypeEnum
    {
        Identifier,
        ColumnName,
        String,
        OpenParenthesis,
        CloseParenthesis,
        Number,
    }

    public class ExpressionToken
    {
        private ExpressionTokenTypeEnum m_type;
        private string m_value;

        public ExpressionToken(ExpressionTokenTypeEnum expressionTokenType, string value)
        {
            m_type = expressionTokenType;
            m_value = value;
        }

        public ExpressionTokenTypeEnum TokenType
        {
            get
            {
                return m_type;
            }
        }

        public string Value
        {
            get
            {
                return m_value;
            }
        }

        public override string ToString()
        {
            return "Token: " + m_type + " - " + ObjectMethods.SafeToString(m_value);
        }

        /// <summary>
        /// Builds text for parse error messages by putting a space before each token value; quotes
        /// and brackets are not restored, so [a] and 'a' both print as a.
        /// </summary>
        public static string ToString(IList<ExpressionToken> tokens)
        {
            string text = "";
            foreach (ExpressionToken token in tokens)
            {
                text += " " + token.Value;
            }
            return text;
        }
    }

    public class ExpressionTokenizer
    {
        private static ILogger m_logger = null;

        public ExpressionTokenizer()
        {
            if (m_logger == null)
            {
                m_logger = LoggerProvider.GetLogger(this.GetType().Name);
            }
        }

        public IList<ExpressionToken> Tokenize(string expressionString)
        {
            m_logger.Debug("Tokenize() " + expressionString);
            List<ExpressionToken> tokens = new List<ExpressionToken>();

            for (int i = 0; i < expressionString.Length; i++)
            {
                char c = expressionString[i];

                if (Char.IsWhiteSpace(c))
                {
                    // ignore whitespace
                    continue;
                }
                else if (c == '(')
                {
                    tokens.Add(new ExpressionToken(ExpressionTokenTypeEnum.OpenParenthesis, "("));
                }
                else if (c == ')')
                {
                    tokens.Add(new ExpressionToken(ExpressionTokenTypeEnum.CloseParenthesis, ")"));
                }
                else if (c == '[')
                {
                    string id = "";
                    // identifier
                    // skip the current character, it is a quotation mark
                    i++;
                    // Reads up to the closing ']', which the outer loop's i++ then skips; for
                    // [Price] the token is ColumnName Price. With no closing ']', indexing runs
                    // past the end of the string and throws IndexOutOfRangeException.
                    for (; expressionString[i] != ']'; i++)
                    {
                        id = id + expressionString[i];
                    }
                    tokens.Add(new ExpressionToken(ExpressionTokenTypeEnum.ColumnName, id));
                }
                else if (c == '\'' || c == '"' || c == '`')
                {
                    string id = "";
                    // string
                    // skip the current character, it is a quotation mark
                    i++;
                    // Only the same quote character ends the string and there is no escape, so
                    // 'it''s' yields two String tokens, it and s. An unclosed quote throws
                    // IndexOutOfRangeException, as in the bracket case.
                    for (; expressionString[i] != c; i++)
                    {
                        id = id + expressionString[i];
                    }
                    tokens.Add(new ExpressionToken(ExpressionTokenTypeEnum.String, id));
                }
                else if (Char.IsLetter(c))
                {
                    // Letters, digits and underscores continue an identifier, so Sum_2 is one
                    // token; the first other character, such as ')', ends it.
                    string id = "";
                    // we need a temporary here that we can backtrack out of.
                    for (; i < expressionString.Length && (Char.IsLetterOrDigit(expressionString[i]) || expressionString[i] == '_'); i++)
                    {
                        id = id + expressionString[i];
                    }
                    tokens.Add(new ExpressionToken(ExpressionTokenTypeEnum.Identifier, id));
                    // we don't want to whatever caused the loop to break off
                    i--;
                }
                else if (Char.IsDigit(c))
                {
                    // Digits and dots are taken in any order, so 1.5.2 becomes one Number token
                    // that Double.Parse in the parser then rejects. A leading '-' is not a digit
                    // and so reaches the unknown-token branch.
                    string number = "";
                    // we need a temporary here that we can backtrack out of.
                    for (; i < expressionString.Length && (Char.IsDigit(expressionString[i]) || expressionString[i] == '.'); i++)
                    {
                        number = number + expressionString[i];
                    }
                    tokens.Add(new ExpressionToken(ExpressionTokenTypeEnum.Number, number));
                    // we don't want to whatever caused the loop to break off
                    i--;
                }
                else
                {
                    // The position is a zero-based index: for (Add [a] -1) the '-' is reported at
                    // position 9.
                    string error = "Unknown token '" + expressionString[i] + "' in string '" + expressionString + "' at position " + i;
                    m_logger.Warn(error);
                    throw new ApplicationException(error);
                }
            }
            m_logger.Debug("Tokenize() done.");
            return tokens;
        }
    }

    public class ExpressionParser
    {
        private static ILogger m_logger = null;

        public ExpressionParser()
        {
            if (m_logger == null)
            {
                m_logger = LoggerProvider.GetLogger(this.GetType().Name);
            }
        }

        /// <summary>
        /// Parse the string into an orderByExpression
        /// </summary>
        /// <param name="expressionString"></param>
        /// <returns></returns>
        public Expression Parse(string expressionString)
        {
            // Only one expression is parsed; any tokens left after it, as in (Add [a] 1) [b], are
            // not examined.
            IList<ExpressionToken> tokens = new ExpressionTokenizer().Tokenize(expressionString);
            return ParseExpression(tokens);
        }

        /// <summary>
        /// Parse the token list into an orderByExpression
        /// </summary>
        /// <param name="tokens"></param>
        /// <returns></returns>
        private Expression ParseExpression(IList<ExpressionToken> tokens)
        {
            // An Identifier or ')' at this point means an operator name or a closing parenthesis
            // appeared where an operand was expected, and the final branch rejects it.
            ExpressionToken token = NextToken(tokens);
            if (token.TokenType == ExpressionTokenTypeEnum.String)
            {
                return new Constant(token.Value);
            }
            else if (token.TokenType == ExpressionTokenTypeEnum.Number)
            {
                // Double.Parse uses the invariant culture, so the decimal separator is always '.'
                // whatever the machine's locale.
                return new Constant(Double.Parse(token.Value, System.Globalization.CultureInfo.InvariantCulture));
            }
            else if (token.TokenType == ExpressionTokenTypeEnum.ColumnName)
            {
                return new Column(token.Value);
            }
            else if (token.TokenType == ExpressionTokenTypeEnum.OpenParenthesis)
            {
                // After '(' the next token must be an operator name. Because that token is already
                // removed, the error lists only the tokens after it.
                ExpressionToken opToken = NextToken(tokens);
                if (opToken.TokenType != ExpressionTokenTypeEnum.Identifier)
                {
                    string error = "Identifier expected near '" + ExpressionToken.ToString(tokens) + "'.";
                    m_logger.Warn(error);
                    throw new ApplicationException(error);
                }
                OperatorEnum op;
                try
                {
                    // Enum.Parse is case-sensitive here, so the identifier must spell an
                    // OperatorEnum member exactly; its exception is rethrown as an
                    // ApplicationException with the original message appended.
                    op = (OperatorEnum)Enum.Parse(typeof(OperatorEnum), opToken.Value);
                }
                catch (Exception e)
                {
                    string error = "Unknown operator '" + opToken.Value + "'. " + e.Message;
                    m_logger.Warn(error);
                    throw new ApplicationException(error);
                }

                List<Expression> args = new List<Expression>();
                // Arguments are parsed until a ')' is seen, without consuming it. An empty group
                // such as (And) yields an Operator with no arguments, and running out of tokens
                // makes CurrentToken throw.
                while (CurrentToken(tokens).TokenType != ExpressionTokenTypeEnum.CloseParenthesis)
                {
                    args.Add(ParseExpression(tokens));
                }
                // Consumes the ')' so that an enclosing loop continues with the next sibling
                // argument. For (EqualTo [a] 1) the result is EqualTo with Column a and Constant
                // 1.0.
                NextToken(tokens);
                return new Operator(op, args);
            }
            else
            {
                string error = "Expression expected near '" + ExpressionToken.ToString(tokens) + "'.";
                m_logger.Warn(error);
                throw new ApplicationException(error);
            }
        }

        private static ExpressionToken NextToken(IList<ExpressionToken> tokens)
        {
            ExpressionToken token = CurrentToken(tokens);
            // Removing from the front of the shared list is how nested ParseExpression calls
            // advance through the input.
            tokens.RemoveAt(0);
            return token;
        }

        private static ExpressionToken CurrentToken(IList<ExpressionToken> tokens)
        {
            // Every read passes through this check, so both a missing ')' and an empty input
            // string end in this same exception.
            if (tokens.Count == 0)
            {
                string error = "Parse error: Unexpected end of expression. Did you forget a ')'?";
                m_logger.Warn(error);
                throw new ApplicationException(error);
            }
            ExpressionToken token = tokens[0];
            return token;
        }
    }
}

/*
 * Renders relational-algebra expressions as SQL text. Each Visit handles one kind of expression.
 * Operators recurse through ConvertArgs, which adds parentheses by comparing Priority values, and
 * ConverOperator then places the argument strings into the operator's SQL form. Constants other
 * than ints, doubles and booleans become named parameters in the SQLParams shared with the
 * statement converter, so their values are not written into the text. Identifier quoting, string
 * quoting, operator forms and priorities are virtual, so a dialect can change them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Jalrelix.RelationalAlgebra;
using Jalrelix.Utility;

namespace Jalrelix.SQLConversion {
    public abstract class ToSQLExpressionConverter : ExpressionVisitor<string> {
        private SQLParams m_sqlParams;

        public ToSQLExpressionConverter(SQLParams sqlParams) {
            m_sqlParams = sqlParams;
        }

        public string ConvertToSQL(Expression expression) {
            return Visit(expression);
        }

        public override string Visit(Constant constant) {
            // Numbers are written with the invariant culture, so 1.5 stays 1.5 rather than
            // becoming 1,5 under a comma-decimal locale.
            if (constant.Value is int || constant.Value is double)
                return Convert.ToString(constant.Value, CultureInfo.InvariantCulture);
            if (constant.Value is bool) {
                // Booleans become always-true or always-false predicates, which can stand wherever
                // a condition is expected.
                if ((bool)constant.Value == true)
                    return "(1 = 1)";
                else
                    return "(1 = 0)";
            }
            // If this guy is already in the SQLParams, don't make a new one.
            SQLParam sqlParam = m_sqlParams.FindValue(constant.Value);
            if (sqlParam == null)
                sqlParam = m_sqlParams.CreateAnonymousSQLParam(constant.Value);
            return "@" + sqlParam.Name + " ";  // add space afterwards in case of trailing comments
        }

        public override string Visit(Column column) {
            string prefix = null;
            // Without a table name, prefix stays null and string concatenation treats it as empty,
            // giving just [col].
            if (column.TableName != null)
                prefix = Quote(column.TableName) + ".";
            return prefix + Quote(column.ColumnName);
        }

        public override string Visit(Param param) {
            // A parameter is referenced by its name with an @ prefix, in the same form used for
            // constants.
            return "@" + param.Name + " ";  // add space afterwards in case of trailing comments
        }

        public override string Visit(Operator operatorExpression) {
            List<string> argSQLStrings = ConvertArgs(operatorExpression);

            return ConverOperator(operatorExpression.Op, argSQLStrings);
        }

        /// <summary>
        /// Each case reads only the argument positions its operator uses; Coalesce and Plus accept
        /// any number of arguments.
        /// </summary>
        protected virtual string ConverOperator(OperatorEnum op, List<string> argSQLStrings) {
            switch (op) {
            case OperatorEnum.IsNull:
                return argSQLStrings[0] + " is null";
            case OperatorEnum.IsNotNull:
                return argSQLStrings[0] + " is not null";
            case OperatorEnum.Sum:
                return "Sum(" + argSQLStrings[0] + ")";
            case OperatorEnum.Count:
                return "Count(" + argSQLStrings[0] + ")";
            case OperatorEnum.CountDistinct:
                return "Count( distinct " + argSQLStrings[0] + ")";
            case OperatorEnum.Avg:
                // Nulls are ignored here, so Avg over 2, null, 4 gives 3.
                return "Avg(" + argSQLStrings[0] + ")";
            case OperatorEnum.Min:
                return "Min(" + argSQLStrings[0] + ")";
            case OperatorEnum.Max:
                return "Max(" + argSQLStrings[0] + ")";
            case OperatorEnum.Round:
                return "Round(" + argSQLStrings[0] + ", 0)";
            case OperatorEnum.Coalesce:
                return "Coalesce(" + CollectionMethods.ToString(argSQLStrings, ", ") + ")";
            case OperatorEnum.LessThan:
                return argSQLStrings[0] + " < " + argSQLStrings[1];
            case OperatorEnum.LessThanOrEqualTo:
                return argSQLStrings[0] + " <= " + argSQLStrings[1];
            case OperatorEnum.EqualTo:
                return argSQLStrings[0] + " = " + argSQLStrings[1];
            case OperatorEnum.NotEqualTo:
                return argSQLStrings[0] + " <> " + argSQLStrings[1];
            case OperatorEnum.MoreThanOrEqualTo:
                return argSQLStrings[0] + " >= " + argSQLStrings[1];
            case OperatorEnum.MoreThan:
                return argSQLStrings[0] + " > " + argSQLStrings[1];
            case OperatorEnum.And:
                return argSQLStrings[0] + " AND " + argSQLStrings[1];
            case OperatorEnum.Or:
                return argSQLStrings[0] + " OR " + argSQLStrings[1];
            case OperatorEnum.Not:
                return "NOT " + argSQLStrings[0];
            case OperatorEnum.Plus:
                return CollectionMethods.ToString(argSQLStrings, " + ");
            case OperatorEnum.ConcatWS:
                // The first argument is the separator placed between the remaining ones, so
                // separator s with arguments a and b gives a + s + b.
                return CollectionMethods.ToString(CollectionMethods.SubList(argSQLStrings, 1), " + " + argSQLStrings[0] + " + ");
            case OperatorEnum.CastToChar:
                return "CAST(" + argSQLStrings[0] + " AS NVARCHAR)";
            case OperatorEnum.CastToNumber:
                return "CAST(" + argSQLStrings[0] + " AS NUMERIC)";
            case OperatorEnum.FormatDate:
                return "CONVERT(nvarchar, " + argSQLStrings[0] + ", 106)";
            case OperatorEnum.FormatMonth:
                // Offsets a fixed December date by the argument in months, so 1 yields the name of
                // January and 12 the name of December.
                return "DATENAME(month, DATEADD(month, " + argSQLStrings[0] + ", '2000-12-12'))";
            case OperatorEnum.Minus:
            case OperatorEnum.NumericMinus:
                // Both kinds of minus render identically.
                return argSQLStrings[0] + " - " + argSQLStrings[1];
            case OperatorEnum.Divide:
                return argSQLStrings[0] + " / " + argSQLStrings[1];
            case OperatorEnum.Multiply:
                return argSQLStrings[0] + " * " + argSQLStrings[1];
            case OperatorEnum.StringCast_Double:
                // Rendered as its argument, unchanged.
                return argSQLStrings[0];
            case OperatorEnum.Day:
                return "DAY(" + argSQLStrings[0] + ")";
            case OperatorEnum.WeekOfYear:
                return "DATEPART(week, " + argSQLStrings[0] + ")";
            case OperatorEnum.Month:
                return "MONTH(" + argSQLStrings[0] + ")";
            case OperatorEnum.Quarter:
                return "DATEPART(quarter, " + argSQLStrings[0] + ")";
            case OperatorEnum.Year:
                return "YEAR(" + argSQLStrings[0] + ")";
            default:
                throw new SQLConversionException("Unknown operator in ToSQLConverer.Visit(OperatorExpression)");
            }
        }

        /// <summary>
        /// Wraps a child operator in parentheses when it binds no tighter than its parent. For
        /// example, a - (b - c) keeps its parentheses because both operators have priority 70,
        /// while a + b * c needs none because 100 &gt; 70.
        /// </summary>
        private List<string> ConvertArgs(Operator operatorExpression) {
            List<string> argSQLStrings = new List<string>();
            foreach (Expression arg in operatorExpression.Args) {
                string argString = Visit(arg);
                if (arg is Operator) {
                    if (Priority((arg as Operator).Op) <= Priority(operatorExpression.Op))
                        argString = "(" + argString + ")";
                }
                argSQLStrings.Add(argString);
            }
            return argSQLStrings;
        }

        /// <summary>
        /// Higher values bind tighter; function-style operators get 1000 because their own
        /// parentheses already group their arguments.
        /// </summary>
        protected virtual int Priority(OperatorEnum op) {
            switch (op) {
                case OperatorEnum.And: case OperatorEnum.Or:
                    return 10;
                case OperatorEnum.Not:
                    return 20;
                case OperatorEnum.IsNull: case OperatorEnum.IsNotNull:
                case OperatorEnum.LessThan:  case OperatorEnum.LessThanOrEqualTo:  
                case OperatorEnum.EqualTo: case OperatorEnum.NotEqualTo: case OperatorEnum.MoreThanOrEqualTo:  
                case OperatorEnum.MoreThan: 
                    return 50;
                case OperatorEnum.Plus: case OperatorEnum.ConcatWS: case OperatorEnum.Minus: case OperatorEnum.NumericMinus:
                    return 70;
                case OperatorEnum.Divide: case OperatorEnum.Multiply:
                    return 100;
                case OperatorEnum.Sum: case OperatorEnum.Count: case OperatorEnum.CountDistinct: case OperatorEnum.Avg: 
                case OperatorEnum.Min: case OperatorEnum.Max: case OperatorEnum.Coalesce: 
                case OperatorEnum.CastToChar: case OperatorEnum.CastToNumber: case OperatorEnum.FormatDate: case OperatorEnum.FormatMonth:
                case OperatorEnum.StringCast_Double: case OperatorEnum.Round:
                case OperatorEnum.Day:
                case OperatorEnum.WeekOfYear:
                case OperatorEnum.Month:
                case OperatorEnum.Quarter:
                case OperatorEnum.Year:
                    return 1000;
                default:
                    throw new SQLConversionException("Unknown operator in ToSQLConverer.Priority()");
            }
        }

        /// <summary>
        /// Raw SQL text is passed through exactly as given.
        /// </summary>
        public override string Visit(SQLString sqlString) {
            return sqlString.SQL;
        }

        public virtual string Quote(string identifier) {
            // Brackets the name and doubles any closing bracket inside it, so a]b becomes [a]]b].
            return "[" + identifier.Replace("]", "]]") + "]";
        }

        public virtual string QuoteString(string identifier) {
            // Doubles single quotes, so it's becomes 'it''s'.
            return "'" + identifier.Replace("'", "''") + "'";
        }
    }
}

/*
 * Renders relational-algebra operators in MySQL syntax. String, cast and date operators are
 * handled here, and all others go to the base converter. It also overrides identifier quoting and
 * gives the two concat operators a priority of 1000.
 */
using System.Collections.Generic;
using Jalrelix.RelationalAlgebra;
using Jalrelix.Utility;

namespace Jalrelix.SQLConversion
{
	public class ToMySqlExpressionConverter : ToSQLExpressionConverter
	{
		public ToMySqlExpressionConverter(SQLParams sqlParams)
			: base(sqlParams)
		{
		}

		protected override string ConverOperator(OperatorEnum op, List<string> argSQLStrings)
		{
			switch (op)
			{
				case OperatorEnum.Concat:
					return "CONCAT(" + argSQLStrings.ToString(", ") + ")";
				case OperatorEnum.ConcatWS:
					return "CONCAT_WS(" + argSQLStrings.ToString(", ") + ")";
				case OperatorEnum.CastToChar:
					return "CAST(" + argSQLStrings[0] + " AS CHAR)";
				case OperatorEnum.CastToNumber:
					return "CAST(" + argSQLStrings[0] + " AS NUMERIC)";
				case OperatorEnum.FormatDate:
					// %e %b %Y gives the day without a leading zero, the abbreviated month name
					// and a four-digit year.
					return "DATE_FORMAT(" + argSQLStrings[0] + ", '%e %b %Y')";
				case OperatorEnum.FormatMonth:
					// Adds the month number as an interval to a fixed December date and keeps the
					// first three letters of the resulting month name. For example, 1 gives
					// 2001-01-12, which yields "Jan".
					return "CAST(MONTHNAME('2000-12-12' + INTERVAL " + argSQLStrings[0] + " MONTH) AS CHAR(3))";
				case OperatorEnum.Date:
					return "DATE(" + argSQLStrings[0] + ")";
				case OperatorEnum.WeekOfYear:
					return "WEEK(" + argSQLStrings[0] + ")"; // overlaps week between years
				case OperatorEnum.Month:
					return "MONTH(" + argSQLStrings[0] + ")";
				case OperatorEnum.Quarter:
					// Each date-part case passes only the first argument and ignores any others.
					return "QUARTER(" + argSQLStrings[0] + ")";
				default:
					return base.ConverOperator(op, argSQLStrings);
			}
		}

		/// <summary>
		/// MySQL quotes identifiers with backticks; a backtick inside the name is doubled.
		/// </summary>
		public override string Quote(string identifier)
		{
			return "`" + identifier.Replace("`", "``") + "`";
		}

		protected override int Priority(OperatorEnum op)
		{
			switch (op)
			{
				case OperatorEnum.Concat:
				case OperatorEnum.ConcatWS:
					return 1000;	// function calls: very high priority
				default:
					return base.Priority(op);
			}
		}
	}
}

/*
 * Value function names: coalescing, concatenation, casts, date formatting, arithmetic, date parts,
 * powers and roots, logical connectives, comparisons and Cond.
 */
namespace Jalrelix.Logic
{
        public enum ValueFunctionEnum
        {
                Coalesce, Concat, ConcatWS, CastToChar, CastToNumber, FormatDate, FormatMonth,
				Plus, Minus, Divide, Multiply, Date,
				Day, WeekOfYear, Month, Quarter, Year,
				Pow, Sqrt, Ln,
				Or, And, Not, Lt, Le, Eq, Ne, Gt, Ge, Cond
        }
}

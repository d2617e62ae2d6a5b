/*
 * Names the operators a relational-algebra expression can use, grouped as aggregates and null
 * tests, comparisons, logic, string, arithmetic, date and conditional functions.
 */
using System;

namespace Jalrelix.RelationalAlgebra {
    /// <summary>
    /// Members take implicit values from zero in declaration order, so inserting or reordering
    /// members changes the numbers of later ones as stored when serialized.
    /// </summary>
    [Serializable]
    public enum OperatorEnum {
        // Unary
        IsNull,
        IsNotNull,
        Sum,
        Count,
        CountDistinct,
        Avg,
        Min,
        Max,
        Coalesce,

        // Comparison
        LessThan,
        LessThanOrEqualTo,
        EqualTo,
        NotEqualTo,
        MoreThanOrEqualTo,
        MoreThan,

        // Logic
        And,
        Or,
        Not,

        // String
        Concat,
        ConcatWS,
        CastToChar,
        CastToNumber,
        FormatDate,
        FormatMonth,

        // Math
        Plus,
        Minus,
        Divide,
        Multiply,

        // Date
        Date,
        Day,
        WeekOfYear,
        Month,
        Quarter,
        Year,

        // Math
        Power,
        Sqrt,
        Ln,
        Round,
        NumericMinus,

        // Conditional
        Cond,

        // String
        StringCast_Double
    }
}

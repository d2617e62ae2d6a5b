/*
 * Names the MDX functions an expression can apply, grouped into regions by kind: set, scalar and
 * aggregate, navigation, logical, string, arithmetic, temporal, member, miscellaneous and report
 * functions. Members carry no explicit values, so each takes its number from its position in
 * declaration order starting at zero; inserting or reordering a member shifts the number of every
 * member after it. The regions only group the source and have no effect on the values.
 */
using System;

namespace Jalrelix.MDXAlgebra
{
    /// <summary>
    /// Summary for MDXFunctionEnum.
    /// </summary>
    public enum MDXFunctionEnum
    {
        #region Set functions
        CurrentSet,
        Filter,
        CrossJoin,
        NonEmptyCrossJoin,
        Members,
        #endregion
        #region Scalar functions
        CurrentMember,
        DefaultMember,
        PrevMember,
        NextMember,
        Level,
        Ordinal,
        /// <summary>
        /// Aggregate is the aggregate function that MDXEntity's default constructor uses.
        /// </summary>
        Aggregate,
        Sum,
        Avg,
        Count,
        CountDistinct,
        Max,
        Min,
        NoAggregation,
        #endregion
        #region Navigation functions
        TopCount,
        BottomCount,
        Intersect,
        Union,
        Ascendants,
        Descendants,
        Ancestor,
        #endregion
        #region Logical functions
        And,
        Or,
        LessThan,
        MoreThan,
        LessThanOrEqualTo,
        MoreThanOrEqualTo,
        Equal,
        NotEqual,
        CoalesceEmpty,
        #endregion
        #region String functions
        Concat,
        ConcatWS,
        Len,
        InStr,
        Mid,
        CastToChar,
        CastToNumber,
        CastToBoolean,
        CastToDate,
        FormatDate,
        FormatMonth,
        Format,
        #endregion
        #region Arithmetic functions
        Plus,
        Minus,
        Divide,
        Multiply,
        #endregion
        #region Temporal functions
        Date,
        Day,
        WeekOfYear,
        Month,
        Quarter,
        Year,
        #endregion
        #region Member functions
        Properties,
        UniqueName,
        Name,
        Value,
        IsEmpty,
        IsNotEmpty,
        Is,
        IIf,
        #endregion
        #region Misc. functions
        Set,

        Caption,
        #endregion
        #region Report functions
        /// <summary>
        /// Report functions continue the same numbering straight after Caption.
        /// </summary>
        Not,
        Xor,
        Negate,
        Abs,
        Log,
        Sqrt,
        Power,
        Truncate,
        Ratio,
        GroupSize,
        CountAvailableRows,
        CurrentMemberSum,
        CurrentMemberCount,
        CurrentMemberMax,
        CurrentMemberMin,
        CurrentMemberAvg,
        CurrentMemberName,
        DifferenceNotZero,
        DifferenceNotEmpty,
        DifferenceOneAllowZero,
        DifferenceNumberNot0To1,
        LowerBound,
        UpperBound,
        Midpoint,
        FormattedDateTime,
        #endregion
        #region Navigation functions
        /// <summary>
        /// A second Navigation region; its members are numbered after FormattedDateTime, not after
        /// the earlier navigation members.
        /// </summary>
        Attribute,
        Parent,
        Children,
        Siblings,
        Top,
        TopSort,
        ExecutingQuery,
        #endregion
    }
}

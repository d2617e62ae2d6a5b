/*
 * Declares the enumerations that reports use for column kinds and cell alignment.
 */
using System;
using Jalrelix.Logic;

namespace Jalrelix.Reports
{
    /// <summary>
    /// Members take numbers in declaration order, so inserting one mid-list renumbers later
    /// members; bitwise combining would collide, since AggregateCount (1) | DetailCount (2) gives
    /// 3, which is OneCount.
    /// </summary>
    [Serializable]
    public enum ColumnKindEnum
    {
        /// <summary>
        /// A column may carry several kinds at once; lookups test kinds by set membership.
        /// </summary>
        PlottableStat,
        AggregateCount,
        DetailCount,
        OneCount,
        IdField,
        MainDescriptionField,
        DescriptionField,
        HiddenField,
        Incomparable,
        ConstrainedById,
        Normal,
        Total,
        Summary,
        Aggregation,
        MEASURE,
        Selection,
        COUNT,
        DISTINCT_COUNT,
        CORE_COUNT,
        BASIC_COUNT_REFERENCE,
        WORD_INDEX,
        Fact,
        Determined,
        OuterValue,
        Error,
        UserCannotExpand,
        UnprojectedData
    }

    public enum AlignmentEnum
    {
        /// <summary>
        /// General, as value 0, is what an unset alignment holds.
        /// </summary>
        General,
        Left,
        Center,
        Right
    }

}

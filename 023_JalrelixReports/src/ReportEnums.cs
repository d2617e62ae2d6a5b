using System;
using Jalrelix.Logic;

namespace Jalrelix.Reports
{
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
        ConstrainedById
    }

    public enum AlignmentEnum
    {
        General,
        Left,
        Center,
        Right
    }

}

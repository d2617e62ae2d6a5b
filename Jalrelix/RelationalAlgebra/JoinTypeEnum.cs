namespace Jalrelix.RelationalAlgebra
{
using Jalrelix.Utility;
	/// <summary>
	/// Only Inner joins are reordered by JoinOptimizer. Left joins stay in place.
	/// </summary>
	public enum JoinTypeEnum
	{
        /// <summary>
        /// An relational algebra inner join where the two row sets are joined on the 
        /// condition specified in the orderByExpression.
        /// </summary>
        Inner,
        /// <summary>
        /// An relational algebra outer join. The first rowset (the left one) is added
        /// to the result even if the condition in the orderByExpression is not met. The later
        /// outer joins are folded over the first, and if there is not condition
        /// in the orderByExpression met, then all columns from the next set are marked as 
        /// null in the result set.
        /// </summary>
        Left,
	}
}

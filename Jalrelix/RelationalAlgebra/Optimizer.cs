/*
 * Entry point for rewriting a row set tree; it runs GroupByOptimizer once and returns its result.
 */
using System.Data.Common;
using Jalrelix.Utility;

namespace Jalrelix.RelationalAlgebra
{
	public class Optimizer
	{
		public Optimizer() 
		{ }

		public RowSet Optimize(RowSet rowSet)
		{
			return new GroupByOptimizer().Optimize(rowSet);
		}

	}
}

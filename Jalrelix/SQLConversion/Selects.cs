/*
 * A list of Select entries. Copy makes a new list holding the same Select objects, and
 * FindColumnName returns the first case-sensitive name match or null.
 */
using System.Collections.Generic;
using Jalrelix.RelationalAlgebra;

namespace Jalrelix.SQLConversion
{
	public class Selects : List<Select>
	{
		public Selects()
		{
		}
		public Selects(string columnName, string sql, Expression expression)
		{
			Add(new Select(columnName, sql, expression));
		}

		public Selects Copy()
		{
			Selects result = new Selects();
			result.AddRange(this);
			return result;
		}

		public Select FindColumnName(string columnName)
		{
			foreach (Select select in this)
				if (select.ColumnName.Equals(columnName))
					return select;
			return null;
		}
	}
}

using System;

namespace Jalrelix.RelationalAlgebra
{
	/// <summary>
	/// A column that exists in the database.
	/// </summary>
	[Serializable]
	public class TableColumn
	{
		private string m_name;
		/// <summary>
		/// Holds only the column's name.
		/// </summary>
		public TableColumn(string name)
		{
			m_name = name;
		}

		public string Name
		{
			get
			{
				return m_name;
			}
		}
	}
}

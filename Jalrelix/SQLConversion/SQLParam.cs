/*
 * Collects named parameter values for generated SQL. Callers look up an existing parameter by
 * value or by name, or let CreateAnonymousSQLParam invent a name and append the parameter. The
 * name counter belongs to the list and is carried over by Copy, so a copy continues the same
 * numbering.
 */
using System;
using System.Collections.Generic;

namespace Jalrelix.SQLConversion
{
	public class SQLParams : List<SQLParam>
	{
		const string AnonymousParamName = "P_";

		#region Members

		int m_anonymousParamCounter;

		#endregion

		#region Construction

		public SQLParams()
		{
		}

		#endregion

		#region Operators

		public SQLParams Copy()
		{
			SQLParams result = new SQLParams();
			result.AddRange(this);
			result.m_anonymousParamCounter = m_anonymousParamCounter;
			return result;
		}

		public SQLParam FindValue(object value)
		{
			foreach (SQLParam sqlParam in this)
				if (sqlParam.Value.Equals(value))
					return sqlParam;
			return null;
		}

		public SQLParam FindName(string name)
		{
			foreach (SQLParam sqlParam in this)
				if (sqlParam.Name.Equals(name))
					return sqlParam;
			return null;
		}

		public SQLParam CreateAnonymousSQLParam(object value)
		{
			string name;
			do
			{
				// The counter rises before use, so the first name ends in 1. Names already
				// present, such as ones added by hand, are skipped by looping until FindName finds
				// no match.
				m_anonymousParamCounter++;
				name = AnonymousParamName + m_anonymousParamCounter.ToString();
			}
			while (FindName(name) != null);
			SQLParam result = new SQLParam(name, value);
			Add(result);
			return result;
		}

		public Dictionary<string, object> Map { 
			get 
			{ 
				Dictionary <string, object> result = new Dictionary<string, object>();
				foreach (SQLParam sqlParam in this)
					result[sqlParam.Name] = sqlParam.Value;
				return result;
			} 
		}


		#endregion

		
	}

	public class SQLParam
	{
		private string m_name;
		private object m_value;

		public SQLParam(string name, object value)
		{
			m_name = name;
			m_value = value;
		}

		public string Name { get { return m_name; } }
		public object Value { get { return m_value; } }
	}
}

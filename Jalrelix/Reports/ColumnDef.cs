/*
 * Describes a report column: its kinds, title, units, format and alignment, layered on a
 * ReferentFunction that holds the name, count and id flags, default aggregation and an optional
 * term. The constructor sets the base count flag from the DetailCount or AggregateCount kind and
 * the id flag from IdField. Static factories build common shapes such as counts, ids, labels and
 * descriptions. The Find and Get helpers scan a sequence of definitions in order and return the
 * first match.
 */
using System;
using System.Collections.Generic;

using Jalrelix.Logic;
using Jalrelix.Utility;

namespace Jalrelix.Reports
{
	public class ColumnDef: ReferentFunction
	{
		/// <summary>
		/// A null term marks a column read directly from the source relation;
		/// ReportColumnsCollector turns only such columns into non-aggregate report columns.
		/// </summary>
		public ColumnDef(
			string columnName
			, IEnumerable<ColumnKindEnum> columnKinds
			, AggregationEnum defaultAggregation
			, Term term
			, string title
			, string unitsString
			, string format
			, AlignmentEnum alignment)
			:base(columnName,
				CollectionMethods.Contains(columnKinds, ColumnKindEnum.DetailCount) || CollectionMethods.Contains(columnKinds, ColumnKindEnum.AggregateCount),
				CollectionMethods.Contains(columnKinds, ColumnKindEnum.IdField),
				defaultAggregation,
				term)
		{
			m_columnKinds.AddRange(columnKinds);
			m_title = title;
			m_unitsString = unitsString;
			m_format = format;
			m_alignment = alignment;
		}

		public bool IsOfKind(ColumnKindEnum columnKind)
		{
			return m_columnKinds.Contains(columnKind);
		}

		public IEnumerable<ColumnKindEnum> ColumnKinds
		{
			get
			{
				return m_columnKinds;
			}
		}

		public string Title
		{
			get
			{
				return m_title;
			}
		}
		
		public string UnitsString
		{
			get
			{
				return m_unitsString;
			}
		}

		public string Format
		{
			get
			{
				return m_format;
			}
		}

		public AlignmentEnum Alignment
		{
			get
			{
				return m_alignment;
			}
		}

		public override string ToString()
		{
			return base.ToString() + " kinds: " + CollectionMethods.ToString(m_columnKinds)
				+ " title: " + m_title + " units: " + m_unitsString;
		}

		/// <summary>
		/// The column is named "Count", flagged as a count through DetailCount, summed when
		/// aggregated and has no term; the given name is used only as its title.
		/// </summary>
		public static ColumnDef OneCount(string name)
		{
			return new ColumnDef(
				"Count",
				new ColumnKindEnum[]
				{
					ColumnKindEnum.DetailCount,
					ColumnKindEnum.OneCount,
				},
				AggregationEnum.Sum,
				null,
				name,
				null,
				null,
				AlignmentEnum.General);
		}

		/// <summary>
		/// Shares the name "Count" and the DetailCount kind with OneCount, so it is also treated as
		/// a count column; values are right-aligned and the caller picks aggregation, units and
		/// format.
		/// </summary>
		public static ColumnDef Quantity(string name, AggregationEnum aggregation = AggregationEnum.Sum, string units = null, string format = null)
		{
			return new ColumnDef(
				"Count",
				new ColumnKindEnum[]
				{
					ColumnKindEnum.DetailCount,
					default(ColumnKindEnum),
				},
				aggregation,
				null,
				name,
				units,
				format,
				AlignmentEnum.Right);
		}

		/// <summary>
		/// Hidden id column that keeps the last value when aggregated; its name and title are the
		/// same string.
		/// </summary>
		public static ColumnDef Id(string name)
		{
			return new ColumnDef(
				name,
				new ColumnKindEnum[]
				{
					ColumnKindEnum.HiddenField,
					ColumnKindEnum.IdField,
				},
				AggregationEnum.Last,
				null,
				name,
				null,
				null,
				AlignmentEnum.General);
		}

		/// <summary>
		/// Visible id column that FindMainDescription also reports as the main description.
		/// </summary>
		public static ColumnDef IdAndLabel(string name)
		{
			return new ColumnDef(
				name,
				new ColumnKindEnum[]
				{
					ColumnKindEnum.IdField,
					ColumnKindEnum.MainDescriptionField,
				},
				AggregationEnum.Last,
				null,
				name,
				null,
				null,
				AlignmentEnum.General);
		}

		/// <summary>
		/// The separator constant is the first argument of Concat, ahead of the column terms, so
		/// Label("Full", ", ", "First", "Last") yields Concat(", ", First, Last). Because the term
		/// is non-null, this column is computed rather than read from the source.
		/// </summary>
		public static ColumnDef Label(string name, string separator, params string[] columnNames)
		{
			List<Term> terms = new List<Term>();
			terms.Add(new ConstantTerm(separator));
			terms.AddRange(ReferentFunction.NamesToTerms(columnNames));
			Term labelTerm = new ValueFunctionTerm(ValueFunctionEnum.Concat, terms);

			return new ColumnDef(
				name,
				new ColumnKindEnum[]
				{
					ColumnKindEnum.MainDescriptionField,
				},
				AggregationEnum.Last,
				labelTerm,
				name,
				null,
				null,
				AlignmentEnum.General);
		}

		
		public static ColumnDef Desc(string name)
		{
			return Desc(name, null);
		}

		public static ColumnDef Desc(string name, string format)
		{
			return new ColumnDef(
				name,
				new ColumnKindEnum[]
				{
					ColumnKindEnum.DescriptionField,
				},
				AggregationEnum.Last,
				null,
				name,
				null,
				format,
				AlignmentEnum.General);
		}

		public static ColumnDef LabelAndDesc(string name)
		{
			return LabelAndDesc(name, null);
		}

		public static ColumnDef LabelAndDesc(string name, string format)
		{
			return new ColumnDef(
				name,
				new ColumnKindEnum[]
				{
					ColumnKindEnum.DescriptionField,
					ColumnKindEnum.MainDescriptionField,
				},
				AggregationEnum.Last,
				null,
				name,
				null,
				format,
				AlignmentEnum.General);
		}

		/// <summary>
		/// Has a single default kind and no term, so it is neither a count nor an id; the caller
		/// picks the aggregation and units.
		/// </summary>
		public static ColumnDef AggregatedStat(string name, AggregationEnum aggregation, string units)
		{
			return new ColumnDef(name, new ColumnKindEnum[]{ default(ColumnKindEnum) }, aggregation, null, name, units, null, AlignmentEnum.General);
		}

		/// <summary>
		/// With several count columns, only the earliest one in sequence order is returned; null
		/// means none has IsCount set.
		/// </summary>
		public static ColumnDef FindCount(IEnumerable<ColumnDef> columnDefs)
		{
			foreach(ColumnDef columnDef in columnDefs)
			{
				if(columnDef.IsCount)
				{
					return columnDef;
				}
			}

			return null;
		}

		public static ColumnDef GetMainDescription(IEnumerable<ColumnDef> columnDefs)
		{
			ColumnDef columnDef = FindMainDescription(columnDefs);
			if(columnDef == null)
			{
				throw new ArgumentException("Cound not find main description column");
			}

			return columnDef;
		}

		public static ColumnDef FindMainDescription(IEnumerable<ColumnDef> columnDefs)
		{
			foreach(ColumnDef columnDef in columnDefs)
			{
				if(columnDef.IsOfKind(ColumnKindEnum.MainDescriptionField))
				{
					return columnDef;
				}
			}

			return null;
		}

		/// <summary>
		/// Compares Name using case-sensitive string Equals; Get wraps this and throws
		/// ArgumentException instead of returning null.
		/// </summary>
		public static ColumnDef Find(IEnumerable<ColumnDef> columnDefs, string columnName)
		{
			foreach(ColumnDef columnDef in columnDefs)
			{
				if(columnDef.Name.Equals(columnName))
				{
					return columnDef;
				}
			}

			return null;
		}

		public static ColumnDef Get(IEnumerable<ColumnDef> columnDefs, string columnName)
		{
			ColumnDef columnDef = Find(columnDefs, columnName);
			if(columnDef == null)
			{
				throw new ArgumentException("Cound not find a columnDef with name '" + columnName + "'.");
			}
			return columnDef;
		}

		
		/// <summary>
		/// Only the constructor adds to this set, and ColumnKinds returns this same set.
		/// </summary>
		private Set<ColumnKindEnum> m_columnKinds = new Set<ColumnKindEnum>();
		private readonly string m_title;
		private readonly string m_unitsString;
		private readonly string m_format;
		private readonly AlignmentEnum m_alignment;
	}
}

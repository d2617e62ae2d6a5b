/*
 * Holds the fixed settings for showing one report field: the term that yields its value, its
 * title, format string, alignment, section and row and column position. CompareTo gives these
 * objects a layout order: section first, then row, then column, with title and value term as
 * tie-breakers.
 */
using System;
using Jalrelix.Logic;
using Jalrelix.Utility;
using Jalrelix.Reports;

namespace Jalrelix.QueryViewing
{
	public class FieldPresentation : Comparable
	{
		private readonly ReferentFunctionTerm m_valueTerm;
		private readonly string               m_format;
		private readonly AlignmentEnum        m_alignment;
		private readonly string               m_title;
        private readonly SectionEnum          m_section;
		private readonly int                  m_columnPosition;
		private readonly int                  m_rowPosition;

		public FieldPresentation(ReferentFunctionTerm valueTerm, string title, string format, AlignmentEnum alignment, SectionEnum section, int columnPosition, int rowPosition)
		{
			m_valueTerm      = valueTerm;
			m_format         = format;
			m_alignment      = alignment;
			m_title          = title;
			m_columnPosition = columnPosition;
			m_rowPosition    = rowPosition;
			m_section        = section;
		}
		
		public ReferentFunctionTerm ValueTerm
		{
			get {return m_valueTerm;}
		}
		
		public string Format
		{
			get {return m_format;}
		}
		
		public AlignmentEnum Alignment
		{
			get {return m_alignment;}
		}
		
		public int ColumnPositon
		{
			get {return m_columnPosition;}
		}
		
		public int RowPosition
		{
			get {return m_rowPosition;}
		}
		
		public SectionEnum SectionPosition
		{
			get {return m_section;}
		}
		
		public string Title
		{
			get {return m_title;}
		}
		
		/// <summary>
		/// Fields only fall back to their own comparison when the base comparison returns zero. For
		/// example, two Detail fields on row 1 at columns 0 and 2 differ first at the column step,
		/// so column 0 sorts first.
		/// </summary>
		public override int CompareTo(object obj)
		{
			int result = base.CompareTo(obj);
			if (result != 0)
				return result;
				
			FieldPresentation that = obj as FieldPresentation;
			// Enum values compare by their declared order, so Header fields come before Detail
			// fields, and Detail fields before Footer fields.
			result = m_section.CompareTo(that.m_section);
			if (result != 0)
				return result;
			result = this.m_rowPosition.CompareTo(that.m_rowPosition);
			if (result != 0)
				return result;
			result = this.m_columnPosition.CompareTo(that.m_columnPosition);
			if (result != 0)
				return result;
			// string.CompareTo compares titles using the current culture, so the order of titles
			// can change with the culture.
			result = this.m_title.CompareTo(that.m_title);
			if (result != 0)
				return result;
			result = this.m_valueTerm.CompareTo(that.m_valueTerm);
			return result;
		}
    }
}

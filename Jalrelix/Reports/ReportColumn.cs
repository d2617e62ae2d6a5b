/*
 * Describes one output column of a report, tying a referent and a logical column name to a
 * database entity, a title, a set of column kinds and display settings such as units, format and
 * alignment. Static helpers translate between that pair and a database column name, and back
 * again. That name is the referent's text with square brackets removed, then a slash, then the
 * logical name. Other static helpers search a sequence of columns by database name, by referent
 * and logical name, or by referent and kinds. Still others turn row values keyed by database names
 * into values keyed by logical names.
 */
using System;
using System.Collections.Generic;

using Jalrelix.Utility;
using Jalrelix.Logic;

namespace Jalrelix.Reports
{
    [Serializable]
    public class ReportColumn
    {
        Referent m_referent;
        string m_columnName;
        string m_dbEntity;
        string m_title;
        Set<ColumnKindEnum> m_columnKinds = new Set<ColumnKindEnum>();
        string m_unitsString;
        string m_format; // as in ToString("format")
        AlignmentEnum m_alignment;
        object m_comparativeGroup;
        object m_properties;


        public ReportColumn(Referent referent, string columnName, string dbEntity, string title, IEnumerable<ColumnKindEnum> columnKinds, string unitsString, string format, AlignmentEnum alignment,
                             object comparativeGroup, object properties)
        {
            m_referent = referent;
            m_columnName = columnName;
            m_dbEntity = dbEntity;
            m_title = title;
            // A null kinds sequence leaves the kind set empty instead of failing.
            if (columnKinds != null)
                m_columnKinds.AddRange(columnKinds);
            m_unitsString = unitsString;
            m_format = format;
            m_alignment = alignment;
            m_comparativeGroup = comparativeGroup;
            m_properties = properties;
        }


        public Referent Referent
        {
            get { return m_referent; }
        }

        public string LogicalColumnName
        {
            get { return m_columnName; }
        }

        public string DbEntityName
        {
            get { return m_dbEntity; }
        }


        public string Title
        {
            get { return m_title; }
        }

        public bool IsOfKind(ColumnKindEnum columnKind)
        {
            return m_columnKinds.Contains(columnKind);
        }

        public IEnumerable<ColumnKindEnum> ColumnKinds
        {
            get { return m_columnKinds; }
        }

        public string UnitsString
        {
            get { return m_unitsString; }
        }

        public string Format
        {
            get { return m_format; }
        }

        public AlignmentEnum Alignment
        {
            get { return m_alignment; }
        }

        public object ComparativeGroup
        {
            get { return m_comparativeGroup; }
        }

        public object Properties
        {
            get { return m_properties; }
        }

        /// <summary>
        /// A new term is built on every read from the referent and the logical name; the database
        /// name plays no part.
        /// </summary>
        public ReferentFunctionTerm Term
        {
            get { return new ReferentFunctionTerm(m_referent, m_columnName); }
        }

        /// <summary>
        /// Cuts off the referent prefix and the slash without checking that they are present, so
        /// callers test IsDbColumnFromReferent first. With a referent whose text is "[P]", "P/Name"
        /// becomes "Name": the prefix "P" has length 1, plus 1 for the slash, giving Substring(2).
        /// A name shorter than prefix plus slash makes Substring throw ArgumentOutOfRangeException.
        /// </summary>
        public static string DbColumnNameToColumnName(string dbColumnName, Referent referent)
        {
            return dbColumnName.Substring(DbQuotedReferent(referent).Length + 1);
        }

        public static string ReferentFunctionTermToDbColumnName(ReferentFunctionTerm referentFunctionTerm)
        {
            return ReferentAndLogicalColumnNameToDbColumnName(referentFunctionTerm.Referent, referentFunctionTerm.ReferentFunctionName);
        }

        /// <summary>
        /// Inverse of DbColumnNameToColumnName: with a referent whose text is "[P]" and the column
        /// "Name", the result is "P/Name".
        /// </summary>
        public static string ReferentAndLogicalColumnNameToDbColumnName(Referent referent, string columnName)
        {
            return DbQuotedReferent(referent) + "/" + columnName;
        }

        public static bool IsDbColumnFromReferent(string dbColumnName, Referent referent)
        {
            // The slash is part of the test, so referent "P" does not claim a column of referent
            // "PQ" such as "PQ/Name".
            return dbColumnName.StartsWith(DbQuotedReferent(referent) + "/");
        }

        static string DbQuotedReferent(Referent referent)
        {
            // Removes every square bracket anywhere in the referent's text, not just at its ends.
            return referent.ToString().Replace("[", "").Replace("]", "");      
        }

        public string DbColumnName
        {
            get
            {
                return ReferentAndLogicalColumnNameToDbColumnName(m_referent, m_columnName);
            }
        }

        public override string ToString()
        {
            // ToString is called on the column name and the db entity, so both must be non-null
            // here. Properties go through ObjectMethods.SafeToString. Format, alignment and
            // comparative group are not printed.
            return
                "ref: " + m_referent + " column: " + m_columnName.ToString() + " dbEntity: " + m_dbEntity.ToString() + " title: " + m_title + " kinds: " +
                CollectionMethods.ToString<ColumnKindEnum>(m_columnKinds) + " units: " + m_unitsString + " props: " + ObjectMethods.SafeToString(m_properties);
        }

        /// <summary>
        /// Same lookup as Find by database name, but a missing column raises ArgumentException
        /// instead of returning null.
        /// </summary>
        public static ReportColumn Get(IEnumerable<ReportColumn> reportColumns, string dbColumnName)
        {
            ReportColumn reportColumn = Find(reportColumns, dbColumnName);
            if (reportColumn == null)
                throw new ArgumentException("Report db column '" + dbColumnName + "' was not found in the collection.");
            return reportColumn;
        }

        /// <summary>
        /// Returns the first column, in enumeration order, whose database name equals the given one
        /// under ordinal, case-sensitive string equality, or null if none does.
        /// </summary>
        public static ReportColumn Find(IEnumerable<ReportColumn> reportColumns, string dbColumnName)
        {
            foreach (ReportColumn reportColumn in reportColumns)
            {
                if (reportColumn.DbColumnName.Equals(dbColumnName))
                    return reportColumn;
            }

            return null;
        }

        public static ReportColumn Get(IEnumerable<ReportColumn> reportColumns, Referent referent, string columnName)
        {
            ReportColumn reportColumn = Find(reportColumns, referent, columnName);
            if (reportColumn == null)
                throw new ArgumentException("Report column '" + columnName + "' was not found in the collection.");
            return reportColumn;
        }


        /// <summary>
        /// Both the logical name and the referent must match; the first such column wins, and null
        /// means no match.
        /// </summary>
        public static ReportColumn Find(IEnumerable<ReportColumn> reportColumns, Referent referent, string columnName)
        {
            foreach (ReportColumn reportColumn in reportColumns)
            {
                if (reportColumn.LogicalColumnName.Equals(columnName) && reportColumn.Referent.Equals(referent))
                    return reportColumn;
            }

            return null;
        }

        /// <summary>
        /// Collects every column of the referent for which
        /// CollectionMethods.IsSubsetOf(columnKinds, column kinds) holds, keeping input order. The
        /// result is an empty list, not null, when nothing matches.
        /// </summary>
        public static IEnumerable<ReportColumn> Find(IEnumerable<ReportColumn> reportColumns, Referent referent, IEnumerable<ColumnKindEnum> columnKinds)
        {
            List<ReportColumn> foundColumns = new List<ReportColumn>();
            foreach (ReportColumn reportColumn in reportColumns)
            {
                if (reportColumn.Referent.Equals(referent) && CollectionMethods.IsSubsetOf<ColumnKindEnum>(columnKinds, reportColumn.ColumnKinds))
                    foundColumns.Add(reportColumn);
            }
            return foundColumns;
            
        }

        /// <summary>
        /// Keeps each column of the referent whose kinds have a non-empty
        /// CollectionMethods.Intersect with the requested kinds. Report.DefaultOrdering relies on
        /// this with MainDescriptionField alone. The result is an empty list when nothing matches.
        /// </summary>
        public static IEnumerable<ReportColumn> FindIfSatisfiesOne(IEnumerable<ReportColumn> reportColumns, Referent referent, IEnumerable<ColumnKindEnum> columnKinds)
        {
            List<ReportColumn> foundColumns = new List<ReportColumn>();
            foreach (ReportColumn reportColumn in reportColumns)
            {
                if (reportColumn.Referent.Equals(referent) && CollectionMethods.Intersect<ColumnKindEnum>(columnKinds, reportColumn.ColumnKinds).Count > 0)
                    foundColumns.Add(reportColumn);
            }
            return foundColumns;
        }

        /// <summary>
        /// Performs the same scan as Find by database name: the first exact match, or null.
        /// </summary>
        public static ReportColumn FindByDbColumnName(IEnumerable<ReportColumn> reportColumns, string dbColumnName)
        {
            foreach (ReportColumn reportColumn in reportColumns)
            {
                if (reportColumn.DbColumnName.Equals(dbColumnName))
                    return reportColumn;
            }

            return null;
        }
    
        /// <summary>
        /// Keeps input order, so the names line up position by position with the columns.
        /// </summary>
        public static List<string> DbColumnNames(IEnumerable<ReportColumn> reportColumns)
        {
            List<string> dbColumnNames = new List<string>();
            foreach (ReportColumn reportColumn in reportColumns)
                dbColumnNames.Add(reportColumn.DbColumnName);
            return dbColumnNames;
        }

        /// <summary>
        /// Produces the same names that DbColumnName would give for columns holding these terms,
        /// without needing ReportColumn instances.
        /// </summary>
        public static List<string> DbColumnNamesFromTerms(IEnumerable<ReferentFunctionTerm> terms)
        {
            List<string> dbColumNames = new List<string>();
            foreach (ReferentFunctionTerm refTerm in terms)
                dbColumNames.Add(ReportColumn.ReferentFunctionTermToDbColumnName(refTerm));
    
            return dbColumNames;
        }

        /// <summary>
        /// Keeps only entries whose keys carry this referent's prefix and renames them to logical
        /// names. For referent text "[P]", {"P/Name": "x", "Q/Id": 3} becomes {"Name": "x"}.
        /// Distinct keys sharing one prefix give distinct logical names, so no entry overwrites
        /// another.
        /// </summary>
        public static IDictionary<string, object> DbColumnNameValuesToLogicalColumnNameValues(Referent referent, IDictionary<string, object> selection)
        {
            Dictionary<string, object> results = new Dictionary<string, object>();
            foreach (string dbColumnName in selection.Keys)
            {
                if (ReportColumn.IsDbColumnFromReferent(dbColumnName, referent))
                    results[ReportColumn.DbColumnNameToColumnName(dbColumnName, referent)] = selection[dbColumnName];
            }
            return results;
        }

        /// <summary>
        /// Maps columns to terms one for one, in input order, through the Term property.
        /// </summary>
        public static IEnumerable<ReferentFunctionTerm> ToTerms(IEnumerable<ReportColumn> reportColumns)
        {
            List<ReferentFunctionTerm> terms = new List<ReferentFunctionTerm>();
            foreach(ReportColumn reportColumn in reportColumns)
                terms.Add(reportColumn.Term);

            return terms;
        }
    } 
}

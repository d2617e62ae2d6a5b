/*
 * Describes one graph axis by the terms that identify its points, the term that supplies each
 * point's label, a display label and a format string. The database column names are not stored.
 * They are derived from the stored terms through ReportColumn each time they are read.
 */
using System.Collections.Generic;
using Jalrelix.Logic;
using Jalrelix.Reports;
using Jalrelix.Utility;

namespace Jalrelix.QueryViewing
{
    public class GraphAxisInfo
    {
        readonly IList<ReferentFunctionTerm> m_idReferentFunctionTerms;
        private readonly ReferentFunctionTerm m_labelReferentFunctionTerm;
        private readonly string m_label;
        private readonly string m_format;

        public GraphAxisInfo(IEnumerable<ReferentFunctionTerm> idReferentFunctionTerms, ReferentFunctionTerm labelReferentFunctionTerm, string label, string format)
        {
            m_idReferentFunctionTerms = idReferentFunctionTerms.CreateList();
            m_labelReferentFunctionTerm = labelReferentFunctionTerm;
            m_label = label;
            m_format = format;
        }

        public IEnumerable<ReferentFunctionTerm> IdTerms
        {
            get { return m_idReferentFunctionTerms; }
        }

        public IEnumerable<string> IdDbColumnNames
        {
            // Recomputed on every access from the stored terms, so the names always follow
            // m_idReferentFunctionTerms.
            get { return ReportColumn.DbColumnNamesFromTerms(m_idReferentFunctionTerms); }
        }

        public ReferentFunctionTerm LabelReferentFunctionTerm
        {
            get { return m_labelReferentFunctionTerm; }
        }

        public string LabelDbColumnName
        {
            // Derived on each read from the stored label term, in the same way as IdDbColumnNames.
            get { return ReportColumn.ReferentFunctionTermToDbColumnName(m_labelReferentFunctionTerm); }
        }

        public string Label
        {
            get { return m_label; }
        }

        public string Format
        {
            get { return m_format; }
        }

        public override string ToString()
        {
            // Text for diagnostics. It reads both derived column-name properties, so each call
            // runs the ReportColumn conversions again.
            return "id cols: " + IdDbColumnNames.ToString(",") + " lab col: " + LabelDbColumnName + " lab: " + m_label;
        }
    }
}

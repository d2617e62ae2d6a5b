/*
 * Bundles a query formula with the referent lists and restrictions used to lay out a report, and
 * derives the report's columns from that formula once, when the report is constructed. The
 * constructor copies each passed sequence into lists owned by the instance. It then runs
 * ReportColumnsCollector over the formula, using those referent descriptions. FreeReferents is
 * recomputed from the formula each time it is read. DefaultOrdering picks the main description
 * columns of the group-by referents.
 */
using System.Collections.Generic;

using Jalrelix.Logic;
using Jalrelix.Utility;

namespace Jalrelix.Reports
{
    public class Report
    {
        Formula m_formula;
        List<ReferentDesc> m_referentDescs = new List<ReferentDesc>();
        List<Referent> m_topicReferents = new List<Referent>();
        List<Referent> m_groupByReferents = new List<Referent>();
        List<Referent> m_referentsInDepthFirstOrder = new List<Referent>();
        /// <summary>
        /// This initial dictionary is replaced in the constructor by the one built from the
        /// restrictions argument.
        /// </summary>
        Dictionary<Referent, Formula> m_restrictions = new Dictionary<Referent, Formula>();
        List<ReportColumn> m_reportColumns = new List<ReportColumn>();

        public Report(Formula formula, IEnumerable<ReferentDesc> referentDescs, IEnumerable<Referent> topicReferents, IEnumerable<Referent> groupByReferents,
                       IEnumerable<Referent> referentsInDepthFirstOrder, Dictionary<Referent, Formula> restrictions)
        {
            m_formula = formula;
            m_referentDescs.AddRange(referentDescs);
            m_topicReferents.AddRange(topicReferents);
            m_groupByReferents.AddRange(groupByReferents);
            m_referentsInDepthFirstOrder.AddRange(referentsInDepthFirstOrder);
            m_restrictions = DictionaryMethods.CreateDictionary<Referent, Formula>(restrictions);
            // Must run after the referent descriptions are added, because the collector is given
            // m_referentDescs and would otherwise see an empty list.
            m_reportColumns.AddRange(new ReportColumnsCollector(m_referentDescs).Collect(m_formula));
            
        }

        public Formula Formula
        {
            get { return m_formula; }
        }

        public IEnumerable<ReferentDesc> ReferentDescs
        {
            get { return m_referentDescs; }
        }

        public IEnumerable<ReportColumn> ReportColumns
        {
            get { return m_reportColumns; }
        }

        public IEnumerable<Referent> TopicReferents
        {
            get { return m_topicReferents; }
        }

        public IEnumerable<Referent> FreeReferents
        {
            get
            {
                // A new collector walks the formula on every read, so callers get a freshly
                // computed sequence rather than a stored one.
                return new FreeReferentsCollector().Collect(m_formula);
            }
        }

        public IEnumerable<Referent> GroupByReferents
        {
            get { return m_groupByReferents; }
        }

        public IEnumerable<ReferentFunctionTerm> DefaultOrdering
        {
            get
            {
                // Builds one term per group-by referent, in group-by order, from the first column
                // of that referent marked MainDescriptionField. A referent without such a column
                // adds nothing. For example, with group-by referents A and B where only B has a
                // main description column, the result holds just B's term.
                List<ReferentFunctionTerm> orderings = new List<ReferentFunctionTerm>();
                foreach (Referent referent in m_groupByReferents)
                {
                    ReportColumn firstDescription = CollectionMethods.First<ReportColumn>(
                        ReportColumn.FindIfSatisfiesOne(m_reportColumns, referent, new ColumnKindEnum[] { ColumnKindEnum.MainDescriptionField }), null);
                    if (firstDescription != null)
                        orderings.Add(firstDescription.Term);
                }
                return orderings;
            }
        }

        public IEnumerable<Referent> ReferentsInDepthFirstOrder
        {
            get { return m_referentsInDepthFirstOrder; } 
        }

        public Dictionary<Referent, Formula> Restrictions
        {
            get { return m_restrictions; }
        } 


        public override string ToString()
        {
            // Only the formula, topic referents and referent descriptions appear here; columns,
            // group-by referents and restrictions are left out.
            return
                "Report: " +
                m_formula +
                "\nTOPIC REFs: " +
                CollectionMethods.ToString<Referent>(m_topicReferents, ", ") +
                "\nREFERENT DESC: " +
                CollectionMethods.ToString<ReferentDesc>(m_referentDescs, ", ");
        }


    }


}

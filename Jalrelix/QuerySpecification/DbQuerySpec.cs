/*
 * Describes a database query: a formula, the terms to group by, the ordered output columns, and
 * flags for human-only output, empty suppression and level collapsing. The short constructor names
 * each column after its term's ToString and leaves groupings and suppressed terms empty and every
 * flag false. The full constructor fills each list through CollectionMethods.CreateList. The
 * column-name readers derive their results from the single column list, so its order sets the
 * output order. SuppressedEmptyFormula builds a zero-test disjunction over the suppressed terms
 * and wraps the query formula in it when suppression applies.
 */
using System.Collections.Generic;

using Jalrelix.Logic;
using Jalrelix.Utility;

namespace Jalrelix.QuerySpecification
{
    public class DbQuerySpec
    {
        private readonly Formula m_formula;
        private readonly IList<ReferentFunctionTerm> m_groupings;
        private readonly IList<DbQueryColumnSpec> m_dbQueryColumnSpecs;
        private readonly bool m_isForHumansOnly;
        private readonly bool m_supressEmpty;
        private readonly IList<ReferentFunctionTerm> m_termsToSuppress;
        private readonly bool m_collapseLevels;
        public DbQuerySpec(Formula formula, IEnumerable<ReferentFunctionTerm> referentFunctionTerms)
        {
            m_formula = formula;
            m_groupings = new List<ReferentFunctionTerm>();
            m_dbQueryColumnSpecs = new List<DbQueryColumnSpec>();
            foreach (ReferentFunctionTerm referentFunctionTerm in referentFunctionTerms)
            {
                // Names come from the term's ToString, not from
                // DbQueryColumnSpec.DefaultColumnName.
                m_dbQueryColumnSpecs.Add(new DbQueryColumnSpec(referentFunctionTerm, referentFunctionTerm.ToString()));
            }
            m_isForHumansOnly = false;
            m_supressEmpty = false;
            m_termsToSuppress = new List<ReferentFunctionTerm>();
            m_collapseLevels = false;
        }
        public DbQuerySpec(Formula formula, IEnumerable<ReferentFunctionTerm> groupings, IEnumerable<DbQueryColumnSpec> dbQueryColumnSpecs, bool isForHumansOnly, bool suppressEmpty, IEnumerable<ReferentFunctionTerm> termsToSuppres, bool collapseLevels)
        {
            m_formula = formula;
            m_groupings = CollectionMethods.CreateList(groupings);
            m_dbQueryColumnSpecs = CollectionMethods.CreateList(dbQueryColumnSpecs);
            m_isForHumansOnly = isForHumansOnly;
            m_supressEmpty = suppressEmpty;
            m_termsToSuppress = CollectionMethods.CreateList(termsToSuppres);
            m_collapseLevels = collapseLevels;
        }

        public Formula Formula
        {
            get { return m_formula; }
        }

        public Formula SuppressedEmptyFormula
        {
            get
            {
                // Starts as null, so the first CreateOr call receives null as its left operand.
                Formula suppressEmptyFormula = null;
                if (m_supressEmpty)
                {
                    // Each term adds two equality tests, one per orientation. For terms a and b
                    // the chain is built in the order 0=a, a=0, 0=b, b=0, all joined by CreateOr.
                    foreach (ReferentFunctionTerm referentFunctionTerm in m_termsToSuppress)
                    {
                        suppressEmptyFormula = FormulaBuilder.CreateOr(
                            suppressEmptyFormula,
                            new ComparisonFormula(
                                ComparisonOperatorEnum.EqualTo,
                                new ConstantTerm(0),
                                referentFunctionTerm));
                        suppressEmptyFormula = FormulaBuilder.CreateOr(
                            suppressEmptyFormula,
                            new ComparisonFormula(
                                ComparisonOperatorEnum.EqualTo,
                                referentFunctionTerm,
                                new ConstantTerm(0)));
                    }
                }
                // The value stays null when suppression is off or there are no terms to suppress,
                // and then the plain formula is returned unchanged.
                if (suppressEmptyFormula != null)
                {
                    // Wraps the original formula with the disjunction and an empty referent array.
                    return new ConstraintFormula(suppressEmptyFormula, new Referent[]{}, m_formula);
                }
                return m_formula;
            }
        }

        public IEnumerable<ReferentFunctionTerm> Groupings
        {
            get { return m_groupings; }
        }

        public IEnumerable<string> GroupingsAsDbColumnNames
        {
            get
            {
                List<string> dbColumnNames = new List<string>();
                // The result follows the order of the groupings. A grouping with no matching
                // column spec is skipped silently, so the list can be shorter than Groupings.
                foreach (ReferentFunctionTerm referentFunctionTerm in m_groupings)
                {
                    DbQueryColumnSpec dbQueryColumnSpec = DbQueryColumnSpec.FindByReferentFunctionTerm(m_dbQueryColumnSpecs, referentFunctionTerm);
                    if (dbQueryColumnSpec != null)
                    {
                        dbColumnNames.Add(dbQueryColumnSpec.ColumnName);
                    }
                }
                return dbColumnNames;
            }
        }
        
        public IEnumerable<DbQueryColumnSpec> DbQueryColumnSpecs
        {
            get { return m_dbQueryColumnSpecs; }
        }

        public IDictionary<string, ReferentFunctionTerm> ColumnNames
        {
            get
            {
                Dictionary<string, ReferentFunctionTerm> columnNames = new Dictionary<string, ReferentFunctionTerm>();
                foreach (DbQueryColumnSpec dbQueryColumnSpec in m_dbQueryColumnSpecs)
                {
                    // The indexer overwrites, so when two specs share a column name the map keeps
                    // the later term. Use OrderedColumnNames when duplicates or order matter.
                    columnNames[dbQueryColumnSpec.ColumnName] = dbQueryColumnSpec.ReferentFunctionTerm;
                }
                return columnNames;
            }
        }

        public IEnumerable<Pair<string, ReferentFunctionTerm>> OrderedColumnNames
        {
            get
            {
                List<Pair<string, ReferentFunctionTerm>> orderedColumnNames = new List<Pair<string,ReferentFunctionTerm>>();
                // Keeps the list order and every entry, duplicate names included.
                foreach (DbQueryColumnSpec dbQueryColumnSpec in m_dbQueryColumnSpecs)
                {
                    orderedColumnNames.Add(new Pair<string, ReferentFunctionTerm>(dbQueryColumnSpec.ColumnName, dbQueryColumnSpec.ReferentFunctionTerm));
                }
                return orderedColumnNames;
            }
        }

        public bool SuppressEmpty
        {
            get { return m_supressEmpty; }
        }

        public IEnumerable<ReferentFunctionTerm> TermsToSuppress
        {
            get { return m_termsToSuppress; }
        }

        public bool IsForHumansOnly
        {
            get { return m_isForHumansOnly; }
        }

        public bool CollapseLevels
        {
            get { return m_collapseLevels; }
        }
    }
}

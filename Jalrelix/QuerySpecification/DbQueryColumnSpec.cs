/*
 * Pairs a referent-function term with the output column name it gets in a database query, and
 * offers lookups over a sequence of such pairs by either side. The static finders scan in
 * enumeration order and return the first match or null, so a later duplicate term or name is never
 * found. DefaultColumnName gives one way to build a name from a term.
 */
using System;
using System.Collections.Generic;

using Jalrelix.Logic;

namespace Jalrelix.QuerySpecification
{
    public class DbQueryColumnSpec
    {
        private readonly ReferentFunctionTerm m_referentFunctionTerm;
        private readonly string m_columnName;

        public static string DefaultColumnName(ReferentFunctionTerm referentFunctionTerm)
        {
            // Joins the referent's string form and the function name with a slash, so a referent
            // printing as "x" with function name "Price" gives "x/Price".
            return referentFunctionTerm.Referent.ToString() + "/" + referentFunctionTerm.ReferentFunctionName;
        }

        public DbQueryColumnSpec(ReferentFunctionTerm referentFunctionTerm, string columnName)
        {
            m_referentFunctionTerm = referentFunctionTerm;
            m_columnName = columnName;
        }

        public ReferentFunctionTerm ReferentFunctionTerm
        {
            get { return m_referentFunctionTerm; }
        }

        public string ColumnName
        {
            get { return m_columnName; }
        }

        public static DbQueryColumnSpec FindByReferentFunctionTerm(IEnumerable<DbQueryColumnSpec> dbQueryColumnSpecs, ReferentFunctionTerm referentFunctionTerm)
        {
            foreach (DbQueryColumnSpec dbQueryColumnSpec in dbQueryColumnSpecs)
            {
                // Matching relies on ReferentFunctionTerm's own Equals.
                if (dbQueryColumnSpec.ReferentFunctionTerm.Equals(referentFunctionTerm))
                {
                    return dbQueryColumnSpec;
                }
            }
            return null;
        }

        public static object FindByColumnName(IEnumerable<DbQueryColumnSpec> dbQueryColumnSpecs, String columnName)
        {
            foreach (DbQueryColumnSpec dbQueryColumnSpec in dbQueryColumnSpecs)
            {
                // The spec's name is the receiver here, so a spec whose ColumnName is null makes
                // this call throw.
                if (dbQueryColumnSpec.ColumnName.Equals(columnName))
                {
                    return dbQueryColumnSpec;
                }
            }
            return null;
        }
    }
}

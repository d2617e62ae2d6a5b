/*
 * Holds, for one referent, a set of alternative column-value constraints. Each dictionary maps
 * column names to required values and matches only when all its entries match. The whole
 * constraint matches when any dictionary matches. The public operations never change an existing
 * instance: AddColumnValueConstraint and ClearConstraints return new objects. ConstraintsString
 * keeps readable text for the alternatives, joined by " or ", and Constraint turns the same
 * structure into a formula.
 */
using System;
using System.Collections.Generic;
using Jalrelix.Logic;
using Jalrelix.Utility;

namespace Jalrelix.QueryViewing
{
    public class QuestionViewConstraint
    {
        /// <summary>
        /// Indexes constraints by referent. When two constraints share a referent, the indexer
        /// assignment lets the later one in the sequence overwrite the earlier one.
        /// </summary>
        public static Dictionary<Referent, QuestionViewConstraint> ToDictionary(IEnumerable<QuestionViewConstraint> queryViewConstraints)
        {
            var dict = new Dictionary<Referent, QuestionViewConstraint>();
            foreach (QuestionViewConstraint qvc in queryViewConstraints)
            {
                dict[qvc.Referent] = qvc;
            }
            return dict;
        }
        private Referent m_referent;
        private Set<Dictionary<string, object>> m_columnValueConstraints = new Set<Dictionary<string, object>>();
        private string m_columnValueConstraintsString;

        public QuestionViewConstraint(Referent referent)
            : this(referent, new Set<Dictionary<string, object>>(), "")
        { }

        /// <summary>
        /// Every instance is built through this constructor. The set starts empty from the field
        /// initializer and then receives the supplied alternatives.
        /// </summary>
        private QuestionViewConstraint(Referent referent, IEnumerable<Dictionary<string, object>> columnValueConstraints, string constraintsString)
        {
            m_referent = referent;
            m_columnValueConstraints.AddRange(columnValueConstraints);
            m_columnValueConstraintsString = constraintsString;
        }

        public Referent Referent
        {
            get { return m_referent; }
        }

        public IEnumerable<Dictionary<string, object>> Constraints
        {
            get { return m_columnValueConstraints; }
        }

        public Formula Constraint
        {
            get
            {
                // Builds an OR over the alternatives, where each alternative is a join of equality
                // comparisons on its columns. For example, {a=1,b=2} and {a=3} give (a=1 join b=2)
                // or a=3. The first call of each loop passes null to the builder. With no
                // alternatives the result stays null. A value that is not IComparable becomes a
                // null constant because of the "as" cast.
                Formula formula = null;
                foreach (Dictionary<string, object> columnValueConstraint in m_columnValueConstraints)
                {
                    Formula disjunct = null;
                    foreach (string constraint in columnValueConstraint.Keys)
                    {
                        disjunct = FormulaBuilder.CreateJoin(disjunct,
                                                             new ComparisonFormula(ComparisonOperatorEnum.EqualTo, new ReferentFunctionTerm(m_referent, constraint), new ConstantTerm(columnValueConstraint[constraint] as IComparable)));
                    }
                    formula = FormulaBuilder.CreateOr(formula, disjunct);
                }
                return formula;
            }
        }

        public string ConstraintsString
        {
            get { return m_columnValueConstraintsString; }
        }

        internal bool SatisfiesColumnValueConstraint(IDictionary<string, object> columnValues)
        {
            // Returns false when there are no alternatives. An empty dictionary alternative
            // matches any row.
            foreach (Dictionary<string, object> columnValueConstraint in m_columnValueConstraints)
            {
                bool allMatch = true;
                foreach (string constraintColumn in columnValueConstraint.Keys)
                {
                    // Indexing columnValues throws KeyNotFoundException if a constrained column is
                    // missing from the row, so callers must supply every constrained column.
                    if (!columnValues[constraintColumn].SafeEquals(columnValueConstraint[constraintColumn]))
                    {
                        allMatch = false;
                        break;
                    }
                }
                if (allMatch) return true;
            }
            return false;
        }

        public QuestionViewConstraint AddColumnValueConstraint(IDictionary<string, object> columnValueConstraint, string constraintString)
        {
            string columnValueConstraintsString = m_columnValueConstraintsString;
            // The first alternative's text stands alone, and later ones are appended with " or ".
            // For example, adding "x" and then "y" gives "x or y".
            if (columnValueConstraintsString == null || columnValueConstraintsString.Length == 0)
            {
                columnValueConstraintsString = constraintString;
            }
            else
            {
                columnValueConstraintsString += " or " + constraintString;
            }
            // The caller's entries go into a fresh dictionary, so later edits to the caller's
            // dictionary do not reach this constraint.
            Dictionary<string, object> newConstraint = new Dictionary<string, object>();
            newConstraint.AddRange(columnValueConstraint);

            QuestionViewConstraint result = new QuestionViewConstraint(m_referent,
                                                          CollectionMethods.Add<Dictionary<string, object>>(m_columnValueConstraints, newConstraint),
                                                          columnValueConstraintsString);
            return result;
        }

        public QuestionViewConstraint ClearConstraints()
        {
            // Keeps the referent but drops all alternatives and their text. The instance it is
            // called on is unchanged.
            return new QuestionViewConstraint(Referent, new List<Dictionary<string, object>>(), "");
        }
    }
}

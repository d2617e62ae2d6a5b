/*
 * Builds an MDX query string from a cube name, a list of levels, a list of members, their member
 * definitions and a constraint expression. StatementString works on a local copy of the
 * definitions. It adds the constraint under a placeholder member so MDXOptimizer handles it like
 * any visible member, then runs the optimizer passes. From the optimized result it writes a WITH
 * clause of calculated members, a SELECT that puts the m_onRowsMembers list ON COLUMNS and a
 * filtered crossjoin of the m_onColumnsLevels members ON ROWS, and a FROM clause.
 */
using System.Collections.Generic;
using Jalrelix.Utility;

namespace Jalrelix.MDXAlgebra
{
    public class MDXStatement
    {
        /// <summary>
        /// MDX statement generated according to new rules
        /// The MDX statement looks like this:
        /// WITH MEMBERS AS (...) SELECT ON COLUMNS {...} ON ROWS {...} FROM...
        /// </summary>
        private readonly string m_cubeName;
        private readonly IList<MDXLevelDesc> m_onColumnsLevels;
		private readonly IList<MDXMemberExpression> m_onRowsMembers;
        /// <summary>
        /// Definitions keyed by member expression; the keys become the WITH MEMBER entries, and the
        /// values supply each member's expression and cell formatter.
        /// </summary>
        private readonly IDictionary<MDXMemberExpression, MDXMemberDef> m_memberToMemberDef;
        private readonly MDXExpression m_constraint;
        /// <summary>
        /// Passed to the optimizer, and also used below to drop members that have constant
        /// definitions from the column list.
        /// </summary>
        private readonly bool m_areSimplificationsAllowed;

        public MDXStatement(string cubeName,
            IEnumerable<MDXLevelDesc> onColumnsLevels,			
            IEnumerable<MDXMemberExpression> onRowsMembers,
            IDictionary<MDXMemberExpression, MDXMemberDef> memberToMemberDef,
            MDXExpression constraint, 
            bool areSimplificationsAllowed)
        {
            m_cubeName = cubeName;
            m_onColumnsLevels = onColumnsLevels.CreateList<MDXLevelDesc>();            
            m_onRowsMembers = onRowsMembers.CreateList<MDXMemberExpression>();
            m_memberToMemberDef = memberToMemberDef.CreateDictionary();
            m_constraint = constraint;
            m_areSimplificationsAllowed = areSimplificationsAllowed;
        }

        public string StatementString(IMDXExpressionToStringConvertor convertor)
        {
            //will contain the generated string
			var code = new System.Text.StringBuilder();
            //To prepare to optimize we need as constraint to be just 
            //one of the members
            IDictionary<MDXMemberExpression, MDXMemberDef> memberToMemberDef = new Dictionary<MDXMemberExpression, MDXMemberDef>();
            // A fresh local dictionary, so adding the placeholder entry never writes into
            // m_memberToMemberDef.
            memberToMemberDef.AddRange(m_memberToMemberDef);
            // The constraint is stored as if it were a member definition, so the optimizer can
            // rewrite it together with the other members.
            memberToMemberDef[ConstraintPlaceHolder] = new MDXMemberDef(m_constraint, "");
            var visibleMembers = m_onRowsMembers.CreateList<MDXMemberExpression>();
            // The placeholder is listed as visible, so the optimizer treats it as a visible member
            // alongside the others.
            visibleMembers.Add(ConstraintPlaceHolder);
            var optimizer = new MDXOptimizer(memberToMemberDef, visibleMembers,
                m_areSimplificationsAllowed);
            // The passes run in this order: pre-query pass, main optimization, then the pre-query
            // pass again.
            optimizer.OptimizePreQueryGeneration();
            optimizer.Optimize();
            optimizer.OptimizePreQueryGeneration();
            // The optimizer's maps replace the local ones; every later step, including the
            // constraint lookups, reads these results.
            memberToMemberDef = optimizer.MemberToMemberDef;
            visibleMembers = optimizer.VisibleMembers;
            //generate the "WITH" clause for all member expressions
            //needed for the query
            string with = "WITH ";
            // "with" holds "WITH " only until the first real member is written, because it is
            // cleared at the end of each iteration. If the placeholder is the only key, no WITH
            // clause is produced.
            foreach (var member in memberToMemberDef.Keys)
            {
                // ConstraintPlaceHolder returns a new object on every read, so this check and the
                // dictionary lookups depend on MDXMemberExpression equality rather than reference
                // identity.
                if (member.Equals(ConstraintPlaceHolder))
                    //ignore the constraint place holder member
                    continue;

                code.Append(with);
                code.Append(
                    string.Format("\nMEMBER {0} AS {1}",
                        convertor.Convert(member),
                        MDXExpression.QuoteMemberDef(convertor.Convert(memberToMemberDef[member].Expression))
                        )
                    );
                var memberDef = memberToMemberDef[member];
                var cellFormatter = memberDef.CellFormatter;
                // A null or empty formatter adds no property to the member.
                if (cellFormatter!=null && cellFormatter.Length > 0)
                {
                    // This exact value emits a CELL_FORMATTER property naming a formatter class.
                    // Any other non-empty value is copied verbatim into FORMAT_STRING, so "#,##0"
                    // yields , FORMAT_STRING="#,##0".
                    if (cellFormatter.Equals("int-hh:nn:ss"))
                    {
                        code.Append(", ");
                        code.Append("CELL_FORMATTER");
                        code.Append("=\"");
                        code.Append("net.symmetrics.synergy.mondrian.formatter.TimeFormatter");
                        code.Append("\" ");

                    }
                    else
                    {
                        code.Append(", ");
                        code.Append("FORMAT_STRING");
                        code.Append("=\"");
                        code.Append(cellFormatter);
                        code.Append("\" ");
                    }
                }
                with = "";
            }
            //generate the calculated dimension
            code.Append("\nSELECT ");
            var nonEmptyCrossJoin = new System.Text.StringBuilder(); ;
            {
                // Stays true while no member has been written; it then selects the default measure
                // in place of an empty set.
                var first = true;
                var delim = "";
                // Prevents a member that appears more than once in visibleMembers from being
                // listed twice on the axis.
                var codedMembers = new Set<MDXMemberExpression>();
                foreach (var member in visibleMembers)
                {                    
                    if (member.Equals(ConstraintPlaceHolder))
                        continue;                    
                    // When simplifications are on, members whose definition is an MDXConstant are
                    // left out of the column set.
                    if (m_areSimplificationsAllowed)
                    {                        
                        //already taken care of
                        if (memberToMemberDef.ContainsKey(member) && 
                            memberToMemberDef[member].Expression is MDXConstant)
                            continue;
                    }                    
                    if (codedMembers.Contains(member))                       
                    //already generated as it was a non atomic measure                          
                            continue;
                    // The first member is written with an empty delimiter, and every later one
                    // with ", ", so A and B give "A, B".
                    nonEmptyCrossJoin.Append(delim);
                    delim = ", ";

                    nonEmptyCrossJoin.Append(convertor.Convert(member));
                    codedMembers.Add(member);
                    first = false;
                };
                if (first)
                {
                    code.Append("{[Measures].DefaultMember} ON COLUMNS");
                }
                else
                {
                    code.Append("\n{");
                    code.Append(nonEmptyCrossJoin.ToString());
                    code.Append("} ON COLUMNS");
                }

                // The second axis is written only when at least one level was supplied; otherwise
                // the query has just the single axis.
                if (!m_onColumnsLevels.IsEmpty<MDXLevelDesc>())
                {


                    {
                        /* Optimize crossjoin for empty check when the expression is non empty,
                         * that is: any measure expr. that would evaluate to something only if
                         * non empty cell on the other axis.
                         */
                        var nonEmptyCheck = 
                            new MDXExprIsDefaultOnEmptyCellChecker(memberToMemberDef); 
                        // If the constraint expression is default on an empty cell,
                        // NonEmptyCrossJoin is used, so empty combinations are excluded while the
                        // axis is built.
                        bool useNonEmptyCrossjoin =
                            nonEmptyCheck.IsDefaultOnEmptyCell(memberToMemberDef[ConstraintPlaceHolder].Expression);
                        // Starts null and folds each level's members in list order. The first
                        // builder call receives null, so levels A and B give Join(Join(null,
                        // A-members), B-members).
                        MDXExpression otherAxisExpr = null;
                        foreach (var level in m_onColumnsLevels)
                        {
                            if (useNonEmptyCrossjoin)
                            {
                                otherAxisExpr =
                                    MDXExpressionBuilder.CreateNonEmtpyCrossJoin(otherAxisExpr,
                                        MDXExpressionBuilder.LevelMembers(level));
                            }
                            else
                            {
                                otherAxisExpr =
                                    MDXExpressionBuilder.CreateCrossjoin(otherAxisExpr,
                                                                         MDXExpressionBuilder.LevelMembers(level));
                            }
                        }
                        // The rows set is the level crossjoin filtered by the optimized constraint
                        // expression.
                        MDXExpression rowsExpr =
                            MDXExpressionBuilder.CreateFilter(otherAxisExpr,
                                                              memberToMemberDef[ConstraintPlaceHolder].Expression);
                        // The comma separates this axis from the preceding ON COLUMNS set.
                        code.Append(",\n");
                        code.Append(convertor.Convert(rowsExpr));
                        code.Append(" ON ROWS ");
                    }
                }
                code.Append("\nFROM ");
                code.Append(MDXExpression.Quote(m_cubeName));
                return code.ToString();
            }
        }

        /// <summary>
        /// A member named "Constraint" that stands for the constraint inside the optimizer maps; it
        /// is skipped when the WITH clause and the column set are written.
        /// </summary>
        private static MDXMemberExpression ConstraintPlaceHolder
        {
            get 
            { 
                return (new MDXMemberExpression("Constraint"));
            }
        }
    }
}

using System;
using Jalrelix.Utility;

namespace Jalrelix.MDXAlgebra
{
    public abstract class MDXExpression : Comparable
    {
        #region constructors

        public MDXExpression()
        {
        }

        #endregion

        #region non-virtual methods

        /// <summary>
        /// Use this to quote a string that belongs inside an MDX test.
        /// This method adds [] and removes occurrences of ] and [ within identifier.
        /// </summary>
        /// <param name="identifier"></param>
        /// <returns></returns>
        public static string Quote(string identifier)
        {
            // Square brackets are stripped rather than escaped, so "Sales]2024" becomes
            // "[Sales2024]". Two names that differ only by brackets quote to the same identifier.
            return "[" + identifier.Replace("]", "").Replace("[", "") + "]";
        }

        /// <summary>
        /// Use this to quote a string that belongs inside an MDX test.
        /// This method just replaces occurrences of " within value
        /// with "".
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string QuoteString(string value)
        {
            // Embedded double quotes are doubled, so He said "hi" becomes "He said ""hi""". A null
            // value throws before anything is written.
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Takes a value for a member definition and quotes it using single quotes,
        /// replacing ' occurrences using ''.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string QuoteMemberDef(string value)
        {
            // Single quotes are doubled, so O'Brien becomes 'O''Brien'.
            return "'" + value.Replace("'", "''") + "'";
        }

        #endregion

        #region internal virtual methods

        internal abstract T Visit<T>(MDXExpressionVisitor<T> mdxExpressionVisitor);

        #endregion
    }

    public class MDXMemberExpression : MDXExpression
    {
        #region fields

        private string m_expressionString;

        #endregion

        #region constructors

        public MDXMemberExpression(string expressionString)
        {
            m_expressionString = expressionString;
        }

        #endregion

        #region properties

        public string ExpressionString { get { return m_expressionString; } }

        #endregion

        #region non virtual methods

        /// <summary>
        /// The level is found by prefix-matching this member's text against the hierarchy or
        /// dimension text and then counting the ".[" steps that follow. The result is null when no
        /// hierarchy prefix matches.
        /// </summary>
        public MDXLevelDesc Level(MDXLevelDesc hierarchyOrDim)
        {
            // Get the level of this member within the hierarchy or dimension passed in. Does this through the
            // string representation of the MDXMemberExpression.
            MDXDimensionDesc dimensionDesc = hierarchyOrDim.DimensionDesc;
            MDXHierarchyDesc hierarchyDesc = hierarchyOrDim.HierarchyDesc;
            MDXLevelDesc levelDesc = null;

            // With no hierarchy given, the first child of the dimension whose text is a prefix of
            // this member is taken. If that child is not an MDXHierarchyDesc, the "as" cast leaves
            // the hierarchy null.
            if (hierarchyDesc == null)
            {
                foreach (MDXLevelDesc child in dimensionDesc.Children)
                {
                    if (m_expressionString.StartsWith(child.ToString()))
                    {
                        hierarchyDesc = child as MDXHierarchyDesc;
                        break;
                    }
                }
            }
            else if (!m_expressionString.StartsWith(hierarchyDesc.ToString()))
                hierarchyDesc = null;

            // As a worked example, take "[Time].[Year].[2020]" under hierarchy "[Time]". The
            // remainder is ".[Year].[2020]", giving dotCount 2, or 1 when there is an All member.
            if (hierarchyDesc != null)
            {
                // The rest of the string after the hierarchy name.
                string postDescString = m_expressionString.Substring(hierarchyDesc.ToString().Length);
                // The number of ".[" occurrences within postDescString
                int dotCount = 0;
                // The bound of Length - 2 stops the scan before the last two characters. A ".["
                // that starts there cannot open a full segment.
                for (int i = 0; i < postDescString.Length - 2; i++)
                    if (postDescString.Substring(i).StartsWith(".[")) dotCount++;
                // The All member adds one segment that is not a level. Without this step the walk
                // would go one level too deep.
                if (hierarchyDesc.HasAllMember) dotCount--;
                levelDesc = hierarchyDesc;
                // Each step descends to the single child, so the levels must form a chain. The
                // walk stops early with null once it runs out of levels.
                for (int i = 0; levelDesc != null && i < dotCount; i++)
                    levelDesc = levelDesc.Children.TheOne((MDXLevelDesc)null);
            }

            return levelDesc;
        }

        #endregion

        #region overridden methods

        internal override T Visit<T>(MDXExpressionVisitor<T> mdxExpressionVisitor)
        {
            return mdxExpressionVisitor.Visit(this);
        }

        public override int GetHashCode()
        {
            // The hash must follow CompareTo, so the expression text is mixed into the base hash.
            return base.GetHashCode() ^ m_expressionString.GetHashCode();
        }

        public override int CompareTo(object obj)
        {
            // The base comparison decides first. When it returns 0, obj is taken to be an
            // MDXMemberExpression, and any other type makes memberExpr null and throws.
            int resultCompare = base.CompareTo(obj);
            if (resultCompare != 0)
                return resultCompare;
            MDXMemberExpression memberExpr = obj as MDXMemberExpression;
            return this.m_expressionString.CompareTo(memberExpr.m_expressionString);
        }

        public override string ToString()
        {
            return m_expressionString;
        }

        #endregion

        #region region non-virtual methods

        public bool IsDimension(MDXDimensionDesc dimension)
        {
            // The prefix test also accepts members whose level cannot be resolved, such as a
            // member written directly under the dimension name.
            return Level(dimension) != null || m_expressionString.StartsWith(dimension.ToString());
        }

        #endregion
    }
}

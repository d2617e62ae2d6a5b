/*
 * Rewrites column references in an expression into the SQL expressions of the selects they name,
 * so a parent's condition can be placed inside its child's query. Columns whose table is
 * "RightTable" are looked up in the right-hand selects, and all others in the left.
 */
using Jalrelix.RelationalAlgebra;
using Jalrelix.Utility;

namespace Jalrelix.SQLConversion {
    class ColumnMapper : ExpressionMapper {
        private Selects m_selects;
        private Selects m_rightSelects;

        public ColumnMapper(Selects selects, Selects rightSelects) {
            m_selects = selects;
            m_rightSelects = rightSelects;
        }

        public override Expression Visit(Column column) {
            Selects selects = m_selects;
            if (ObjectMethods.SafeEquals(column.TableName, "RightTable")) {
                selects = m_rightSelects;
            }
            if (selects != null) {
                Select select = selects.FindColumnName(column.ColumnName);
                if (select != null)
                    return select.Expression;
            }
            // Unmatched names and null selects leave the column unchanged.
            return column;
        }
    }
}

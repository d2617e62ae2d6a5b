/*
 * Concrete expression converter that adds nothing to its base class, keeping the base quoting and
 * operator SQL.
 */
using Jalrelix.RelationalAlgebra;
using Jalrelix.Utility;

namespace Jalrelix.SQLConversion {
    public class ToSQLServer2000ExpressionConverter : ToSQLExpressionConverter {
        public ToSQLServer2000ExpressionConverter(SQLParams sqlParams) : base(sqlParams) {}
    }
}

namespace Jalrelix.RelationalAlgebra
{
    /// <summary>
    /// Visitor used in determining if an orderByExpression is constant across the entire rowset.
    /// </summary>
    public class Constancy : ExpressionVisitor<bool>
    {
        private bool m_result;

        public bool Result
        {
            get
            {
                return m_result;
            }
        }

        public Constancy(Expression expression)
        {
            m_result = Visit(expression);
        }

        public override bool Visit(Column column)
        {
            return false;
        }

        public override bool Visit(Constant constant)
        {
            return true;
        }

        public override bool Visit(Operator operatorExpression)
        {
            // every one of the arguments must be constant for the entire orderByExpression to be constant.
            foreach (Expression arg in operatorExpression.Args)
            {
                if (!Visit(arg))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Params are treated as constant because they do not vary per row.
        /// </summary>
        public override bool Visit(Param param)
        {
            return true;
        }

        /// <summary>
        /// Raw SQL cannot be analysed, so this throws rather than guess, and any operator
        /// containing it throws too.
        /// </summary>
        public override bool Visit(SQLString sqlString)
        {
            throw new ExpressionException("It is not possible to determine constancy of orderByExpression that contain sql strings.");
        }
    }
}

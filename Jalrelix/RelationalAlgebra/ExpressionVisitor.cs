/*
 * Double-dispatch visitor over expressions: Visit(Expression) calls the node's Visit, which calls
 * back the overload for the node's concrete type.
 */
namespace Jalrelix.RelationalAlgebra
{
	public abstract class ExpressionVisitor<T>
	{
		public abstract T Visit(Constant constant);
		public abstract T Visit(Column column);
		public abstract T Visit(Param param);
		public abstract T Visit(Operator operatorExpression);
		public abstract T Visit(SQLString sqlString);

		public T Visit(Expression expression)
		{
			return expression.Visit(this);
		}

	}
}

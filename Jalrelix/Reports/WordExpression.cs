/*
 * Represents a word search condition as a binary tree: leaves pair a column name with a value, and
 * And or Or nodes join two subtrees. The BuildExpression factories keep that shape. They refuse
 * And or Or without both sides, and they refuse any other operator without a column.
 * TranslateToFormula walks the tree recursively and turns it into a logic Formula over one
 * referent's columns. The LISP persistence members write and read the fields in one fixed order.
 */
using System;
using System.Collections.Generic;

using Jalrelix.Logic;
using Jalrelix.Utility;

namespace Jalrelix.Reports
{
    public enum WordExpressionOperatorEnum { Or, And, Equals, RepeatAny };

    public class WordExpression : ILISPSerializableWithCreation
    {
        WordExpressionOperatorEnum m_operator;
        WordExpression m_leftExpression;
        WordExpression m_rightExpression;
        string m_columnName;
        string m_value;

        /// <summary>
        /// Inner-node constructor; the column name and value stay null.
        /// </summary>
        WordExpression(WordExpressionOperatorEnum op, WordExpression leftExpression, WordExpression rightExpression)
        {
            m_operator = op;
            m_leftExpression = leftExpression;
            m_rightExpression = rightExpression;
        }

        /// <summary>
        /// Leaf constructor; both subexpressions stay null.
        /// </summary>
        WordExpression(WordExpressionOperatorEnum op, string columnName, string value)
        {
            m_operator = op;
            m_columnName = columnName;
            m_value = value;
        }

        protected WordExpression() { }

        public WordExpression LeftExpression
        {
            get { return m_leftExpression; }
        }

        public WordExpression RightExpression
        {
            get { return m_rightExpression; }
        }

        public string ColumnName
        {
            get { return m_columnName; }
        }

        public string Value
        {
            get { return m_value; }
        }

        public WordExpressionOperatorEnum Operator
        {
            get { return m_operator; }
        }

        public static WordExpression BuildExpression(WordExpressionOperatorEnum op, WordExpression lhs, WordExpression rhs)
        {
            // Both sides must be non-null, and any operator other than And or Or is rejected,
            // because this overload only builds inner nodes.
            if (op == WordExpressionOperatorEnum.And || op == WordExpressionOperatorEnum.Or)
            {
                if (lhs == null || rhs == null)
                    throw new ArgumentException("Cannot build expression with NULL on either side of the operator");
                return new WordExpression(op, lhs, rhs);
            }
    
            throw new ArgumentException("WordExpression's can only be combined with AND or OR expressions");
        }

        public static WordExpression BuildExpression(WordExpressionOperatorEnum op, string column, string value)
        {
            // Only operators other than And and Or, namely Equals or RepeatAny, are accepted here;
            // the value is not checked and may be null.
            if (op != WordExpressionOperatorEnum.Or && op != WordExpressionOperatorEnum.And)
            {
                if (column == null)
                    throw new ArgumentException("Cannot compare against a NULL ReportColumn");
                return new WordExpression(op, column, value);
            }

            throw new ArgumentException("Only WordExpression's can be combined with AND or OR expressions");
        }

        public Formula TranslateToFormula(Referent referent)
        {
            // For referent R, Or(Equals Name "a", Equals City "b") becomes an OrFormula of R.Name
            // = "a" and R.City = "b"; And produces a JoinFormula instead. Any operator without a
            // case, such as RepeatAny, leaves ret null.
            Formula ret = null;
            switch (Operator)
            {
                case WordExpressionOperatorEnum.Or:
                    if (LeftExpression == null || RightExpression == null)
                        throw new ArgumentException("Error translating expressions. Trying to combine WordExpression's that are NULL");
                    ret = new OrFormula(LeftExpression.TranslateToFormula(referent), RightExpression.TranslateToFormula(referent));
                    break;
                case WordExpressionOperatorEnum.And:
                    if (LeftExpression == null || RightExpression == null)
                        throw new ArgumentException("Error translating expressions. Trying to combine WordExpression's that are NULL");
                    ret = new JoinFormula(LeftExpression.TranslateToFormula(referent), RightExpression.TranslateToFormula(referent));
                    break;
                case WordExpressionOperatorEnum.Equals:
                    if (ColumnName == null)
                        throw new ArgumentException("Error translating expressions. Trying to compare WordExpression");
                    ret = new ComparisonFormula(ComparisonOperatorEnum.EqualTo, new ReferentFunctionTerm(referent, m_columnName), new ConstantTerm(Value));
                    break;
            }
            return ret;
        }
	#region Auto-generated code for LISP persistency
	/// <summary>
	/// The order written here (operator, column name, left, right, value) must match ReadMembers
	/// exactly, because reading is positional.
	/// </summary>
	public void WriteMembers(List<LISPExpression> exprs)
	{
		LISPSerializer.WriteEnum(exprs, this.m_operator);
		LISPSerializer.WriteString(exprs, this.m_columnName);
		LISPSerializer.WriteObject(exprs, this.LeftExpression);
		LISPSerializer.WriteObject(exprs, this.RightExpression);
		LISPSerializer.WriteString(exprs, this.Value);
	}

	/// <summary>
	/// Reads the fields back in exactly the order WriteMembers wrote them.
	/// </summary>
	public void ReadMembers(IEnumerator<LISPExpression> exprIterator)
	{
		this.m_operator = LISPSerializer.ReadEnum<WordExpressionOperatorEnum>(exprIterator, WordExpressionOperatorEnum.And);
		this.m_columnName = LISPSerializer.ReadString(exprIterator);
		this.m_leftExpression = LISPSerializer.ReadObject<WordExpression>(exprIterator, new WordExpression());
		this.m_rightExpression = LISPSerializer.ReadObject<WordExpression>(exprIterator, new WordExpression());
		this.m_value = LISPSerializer.ReadString(exprIterator);
	}

	/// <summary>
	/// Returns a blank instance, through the protected constructor, whose fields ReadMembers can
	/// then fill.
	/// </summary>
	public ILISPSerializableWithCreation Create()
	{
		return new WordExpression();
	}

	#endregion

    }
}

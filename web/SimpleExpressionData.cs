/*
 * Holds one filter condition in flat form (title, column name, operator, data type and a value)
 * that converts to and from the query layer's QueryParameter and ComparisonFormula. Only the value
 * field that matches DataType carries meaning; the others stay at zero, empty or
 * DateTime.MinValue. An instance is built from a report column as an unused placeholder, from a
 * query parameter, or from a comparison formula. ToQueryParameter and ToFormula turn it back into
 * query-layer objects.
 */
using System;
using System.Collections.Generic;

using Jalrelix.Reports;
using Jalrelix.QuestionSemantics;
using Jalrelix.Logic;
using Jalrelix.Querying;
using Jalrelix;

public class SimpleExpressionData
{
    private string m_title;
    private string m_columnName;
    private string m_relativeClause;
    private OperatorTypeEnum m_operator;
    private DataTypeEnum m_type;
    private string m_stringValue;
    private int m_intValue;
    private double m_doubleValue;
    private DateTime m_dateValue;

    /// <summary>
    /// Leaves every field at its default: null strings, zero numbers and enum fields at their zero
    /// value.
    /// </summary>
    public SimpleExpressionData()
    {
    }

    /// <summary>
    /// Placeholder for a column with no condition yet: operator ParameterNotUsed and String type
    /// with an empty value.
    /// </summary>
    public SimpleExpressionData(ReportColumn reportColumn)
    {
        m_title = reportColumn.Title;
        m_columnName = reportColumn.LogicalColumnName;
        m_relativeClause = null;
        m_type = DataTypeEnum.String;
        m_operator = OperatorTypeEnum.ParameterNotUsed;
        m_stringValue = "";
        m_intValue = 0;
        m_doubleValue = 0.0;
        m_dateValue = DateTime.MinValue;  
    }

    /// <summary>
    /// Title serves as both title and column name, and the operator is always EqualTo.
    /// </summary>
    public SimpleExpressionData(QueryParameter queryParameter)
    {
        m_title = queryParameter.Title;
        m_columnName = queryParameter.Title;
        m_relativeClause = null;
        m_operator = OperatorTypeEnum.EqualTo;
        m_stringValue = "";
        m_intValue = 0;
        m_doubleValue = 0.0;
        m_dateValue = DateTime.MinValue;
        m_type = DataTypeEnum.String;

        // Value wins over DefaultValue when it is non-null. An unlisted parameter type keeps the
        // String type with an empty value.
        switch (queryParameter.QueryParameterType)
        {
            case QueryParameterTypeEnum.String:
                m_type = DataTypeEnum.String;
                if (queryParameter.Value != null)
                {
                    m_stringValue = (string)queryParameter.Value;
                }
                else
                {
                    m_stringValue = (string)queryParameter.DefaultValue;
                }
                break;
            case QueryParameterTypeEnum.Integer:
                m_type = DataTypeEnum.Integer;
                if (queryParameter.Value != null)
                {
                    // Convert.ToInt32 accepts any convertible value, such as a boxed long 7 or the
                    // string "7", and maps null to 0. The Double and Date branches unbox directly
                    // and need exactly that boxed type.
                    m_intValue = Convert.ToInt32(queryParameter.Value);
                }
                else
                {
                    m_intValue = Convert.ToInt32(queryParameter.DefaultValue);
                }
                break;
            case QueryParameterTypeEnum.Double:
                m_type = DataTypeEnum.Double;
                if (queryParameter.Value != null)
                {
                    m_doubleValue = (double)queryParameter.Value;
                }
                else
                {
                    m_doubleValue = (double)queryParameter.DefaultValue;
                }
                break;
            case QueryParameterTypeEnum.Date:
                m_type = DataTypeEnum.Date;
                if (queryParameter.Value != null)
                {
                    m_dateValue = (DateTime)queryParameter.Value;
                }
                else
                {
                    m_dateValue = (DateTime)queryParameter.DefaultValue;
                }
                break;
        }
    }

    public SimpleExpressionData(ComparisonFormula comparisonFormula, IEnumerable<ReportColumn> reportColumns)
    {
        // One side of the comparison must be the referent term and the other the constant, or a
        // cast throws InvalidCastException. Which side holds which is detected, but the operator
        // is copied unchanged either way.
        ReferentFunctionTerm rTerm = (comparisonFormula.HeadTerm is ReferentFunctionTerm) ? (ReferentFunctionTerm)comparisonFormula.HeadTerm : (ReferentFunctionTerm)comparisonFormula.ModifierTerm;
        ConstantTerm cTerm = (comparisonFormula.HeadTerm is ConstantTerm) ? (ConstantTerm)comparisonFormula.HeadTerm : (ConstantTerm)comparisonFormula.ModifierTerm;
        m_columnName = rTerm.ReferentFunctionName;
        // The title comes from the report column matching the term's referent and function name.
        m_title = ReportColumn.Find(reportColumns, rTerm.Referent, rTerm.ReferentFunctionName).Title;
        m_relativeClause = null;
        // Comparison operators not listed fall back to EqualTo.
        switch (comparisonFormula.Opeartor)
        {
            case ComparisonOperatorEnum.LessThan:
                m_operator = OperatorTypeEnum.LessThan;
                break;
            case ComparisonOperatorEnum.LessThanOrEqualTo:
                m_operator = OperatorTypeEnum.LessThanOrEqualTo;
                break;
            case ComparisonOperatorEnum.EqualTo:
                m_operator = OperatorTypeEnum.EqualTo;
                break;
            case ComparisonOperatorEnum.NotEqualTo:
                m_operator = OperatorTypeEnum.NotEqualTo;
                break;
            case ComparisonOperatorEnum.MoreThanOrEqualTo:
                m_operator = OperatorTypeEnum.MoreThanOrEqualTo;
                break;
            case ComparisonOperatorEnum.MoreThan:
                m_operator = OperatorTypeEnum.MoreThan;
                break;
            default:
                m_operator = OperatorTypeEnum.EqualTo;
                break;
        }
        m_stringValue = "";
        m_intValue = 0;
        m_doubleValue = 0.0;
        m_dateValue = DateTime.MinValue;
        // Type defaults to Integer, and the exact runtime type of the constant then picks the
        // field. A long or float matches no branch and stays Integer with IntValue 0. Value must
        // be non-null, since GetType is called on it.
        m_type = DataTypeEnum.Integer;

        if (cTerm.Value.GetType().Equals(typeof(string)))
        {
            m_type = DataTypeEnum.String;
            m_stringValue = (string)cTerm.Value;
        }
        else if (cTerm.Value.GetType().Equals(typeof(int)))
        {
            m_type = DataTypeEnum.Integer;
            m_intValue = (int)cTerm.Value;
        }
        else if (cTerm.Value.GetType().Equals(typeof(double)))
        {
            m_type = DataTypeEnum.Double;
            m_doubleValue = (double)cTerm.Value;
        }
        else if (cTerm.Value.GetType().Equals(typeof(DateTime)))
        {
            m_type = DataTypeEnum.Date;
            m_dateValue = (DateTime)cTerm.Value;
        }
    }
    
    /// <summary>
    /// The current value is given as both value and default, so a round trip through the
    /// QueryParameter constructor keeps it. Any DataType outside the four listed returns null.
    /// </summary>
    internal QueryParameter ToQueryParameter()
    {
        switch (this.m_type)
        {
            case DataTypeEnum.String:
                return new QueryParameter(m_title, QueryParameterTypeEnum.String, this.m_stringValue, this.m_stringValue);
            case DataTypeEnum.Integer:
                return new QueryParameter(m_title, QueryParameterTypeEnum.Integer, this.m_intValue, this.m_intValue);
            case DataTypeEnum.Double:
                return new QueryParameter(m_title, QueryParameterTypeEnum.Double, this.m_doubleValue, this.m_doubleValue);
            case DataTypeEnum.Date:
                return new QueryParameter(m_title, QueryParameterTypeEnum.Date, this.m_dateValue, this.m_dateValue);
        }
        return null;
    }

    internal ComparisonFormula ToFormula()
    {
        // The column is always bound to Word.InstanceReferent, not to the referent the expression
        // may have been read from.
        ReferentFunctionTerm attribute = new ReferentFunctionTerm(Word.InstanceReferent, m_columnName);
        
        // Stays null if DataType matches none of the four cases.
        ConstantTerm constant = null;
        switch(this.m_type)
        {
            case DataTypeEnum.String:
                constant = new ConstantTerm(this.m_stringValue);
                break;
            case DataTypeEnum.Integer:
                constant = new ConstantTerm(this.m_intValue);
                break;
            case DataTypeEnum.Double:
                constant = new ConstantTerm(this.m_doubleValue);
                break;
            case DataTypeEnum.Date:
                constant = new ConstantTerm(this.m_dateValue);
                break;
        }

        // Starts at EqualTo, so ParameterNotUsed and any other unlisted operator produce an
        // equality test.
        ComparisonOperatorEnum enumOp = ComparisonOperatorEnum.EqualTo;
        switch (this.m_operator)
        {
            case OperatorTypeEnum.LessThan:
                enumOp = ComparisonOperatorEnum.LessThan;
                break;
            case OperatorTypeEnum.LessThanOrEqualTo:
                enumOp = ComparisonOperatorEnum.LessThanOrEqualTo;
                break;
            case OperatorTypeEnum.EqualTo:
                enumOp = ComparisonOperatorEnum.EqualTo;
                break;
            case OperatorTypeEnum.NotEqualTo:
                enumOp = ComparisonOperatorEnum.NotEqualTo;
                break;
            case OperatorTypeEnum.MoreThanOrEqualTo:
                enumOp = ComparisonOperatorEnum.MoreThanOrEqualTo;
                break;
            case OperatorTypeEnum.MoreThan:
                enumOp = ComparisonOperatorEnum.MoreThan;
                break;
        }

        return new ComparisonFormula(enumOp, attribute, constant);
    }

    /// <summary>
    /// InstanceSelectionParameterData matches an expression to its report column through this
    /// value, using exact, case-sensitive string equality.
    /// </summary>
    public string Title
    {
        get { return m_title; }
        set { m_title = value; }
    }

    public string ColumnName
    {
        get { return m_columnName; }
        set { m_columnName = value; }
    }

    public string RelativeClause
    {
        get { return m_relativeClause; }
        set { m_relativeClause = value; }
    }

    public OperatorTypeEnum OperatorType
    {
        get { return m_operator; }
        set { m_operator = value; }
    }

    /// <summary>
    /// Selects which of the four value properties ToQueryParameter and ToFormula read.
    /// </summary>
    public DataTypeEnum DataType
    {
        get { return m_type; }
        set { m_type = value; }
    }

    public string StringValue
    {
        get { return m_stringValue; }
        set { m_stringValue = value; }
    }

    public int IntValue
    {
        get { return m_intValue; }
        set { m_intValue = value; }
    }

    public double DoubleValue
    {
        get { return m_doubleValue; }
        set { m_doubleValue = value; }
    }

    public DateTime DateValue
    {
        get { return m_dateValue; }
        set { m_dateValue = value; }
    }
}

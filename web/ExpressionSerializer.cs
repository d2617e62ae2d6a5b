/*
 * Flattens a formula tree of comparisons joined by JoinFormula into a list of
 * SimpleExpressionData, one per comparison, by visiting the tree recursively. The constructor runs
 * the walk once and stores the result, which Expressions then exposes. A null formula gives an
 * empty list. An OrFormula anywhere in the tree throws, so only trees that are joins of
 * comparisons can be turned into a list.
 */
using Jalrelix.Logic;
using Jalrelix.Reports;
using System.Collections.Generic;
using System;
using Jalrelix.Utility;

/// <summary>
/// Collects the comparisons of a formula made of joined comparisons
/// as a list of simple expressions.
/// </summary>
class ExpressionSerializer : ConstraintVisitor<List<SimpleExpressionData>>
{
    private List<SimpleExpressionData> m_expressions;
    private IEnumerable<ReportColumn> m_reportColumns;


    public List<SimpleExpressionData> Expressions
    {
        get { return m_expressions; }
    }

    /// <summary>
    /// Initializes the new instance of the <see cref="ExpressionSerializer"/> class.
    /// </summary>
    public ExpressionSerializer(Formula formula, IEnumerable<ReportColumn> reportColumns)
    {
        if (null == formula)
        {
            m_expressions = new List<SimpleExpressionData>();
        }
        else
        {
            m_reportColumns = reportColumns;
            m_expressions = Visit(formula);
        }
    }    

    public override List<SimpleExpressionData> Visit(ComparisonFormula comparisonFormula)
    {
        List<SimpleExpressionData> expressions = new List<SimpleExpressionData>();
        expressions.Add(new SimpleExpressionData(comparisonFormula, m_reportColumns));
        return expressions;
    }

    public override List<SimpleExpressionData> Visit(JoinFormula joinFormula)
    {
        List<SimpleExpressionData> expressions = new List<SimpleExpressionData>();
        // Left is visited before Right, so the list keeps the comparisons in left-to-right order:
        // for (a join b) join c the result is a, b, c.
        expressions.AddRange(Visit(joinFormula.Left));
        expressions.AddRange(Visit(joinFormula.Right));
        return expressions;
    }

    public override List<SimpleExpressionData> Visit(OrFormula orFormula)
    {
        throw new System.ApplicationException("ExpressionSerializer: Can't serialize given arguments.");
    }
}

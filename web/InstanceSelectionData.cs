/*
 * Builds the data sent to a client for picking entity instances: one editable filter parameter per
 * visible report column, plus a ResultData listing the candidate instances.
 * InstanceSelectionParameterData pairs each column with the matching expression taken from the
 * current instance filter formula. InstanceSelectionData wraps those parameters together with the
 * result list, an entity label and a session string.
 */
using System.Collections.Generic;

using Jalrelix.Logic;
using System.Xml.Serialization;
using Jalrelix.Reports;
using Jalrelix.Utility;
using Jalrelix.QueryViewing;
using Jalrelix.Engines;
using NLIWS;


public struct InstanceSelectionParameterData
{
    List<SimpleExpressionData> m_parameters;

    /// <summary>
    /// Parameters follow report-column order and skip columns that IsColumnVisible rejects; a null
    /// or empty column set yields an empty list.
    /// </summary>
    public InstanceSelectionParameterData(IEnumerable<ReportColumn> reportColumns, Formula instanceFilterFormula)
    {
        m_parameters = new List<SimpleExpressionData>();

        if (!CollectionMethods.IsEmptyOrNull<ReportColumn>(reportColumns))
        {
            ExpressionSerializer es = new ExpressionSerializer(instanceFilterFormula, reportColumns);
            IEnumerable<SimpleExpressionData> expressions = es.Expressions;

            foreach (ReportColumn reportColumn in reportColumns)
            {
                if (ColumnDefinitionData.IsColumnVisible(reportColumn))
                {
                    bool parameterAdded = false;
                    // The first expression whose Title equals the column title is used. A column
                    // with no matching expression gets a placeholder whose operator is
                    // ParameterNotUsed.
                    foreach (SimpleExpressionData expression in expressions)
                    {
                        if (expression.Title == reportColumn.Title)
                        {
                            m_parameters.Add(expression);
                            parameterAdded = true;
                            break;
                        }
                    }
                    if (!parameterAdded)
                    {
                        m_parameters.Add(new SimpleExpressionData(reportColumn));
                    }
                }
            }
        }
    }

    public List<SimpleExpressionData> Parameters
    {
        get { return m_parameters; }
        set { m_parameters = value; }
    }
}

public struct InstanceSelectionData
{
    InstanceSelectionParameterData m_parameterData;
    ResultData m_list;
    string m_entity;
    string m_session;


    public InstanceSelectionData(Jalrelix.Reports.Report report, Formula instanceFilterFormula, IEnumerable<IDictionary<string, object>> instanceSelections, Engine engine)
    {
        m_parameterData = new InstanceSelectionParameterData(report.ReportColumns, instanceFilterFormula);
        // The root level carries the report's topic referents, restrictions and referent
        // descriptions, with an empty referent array and an empty aggregation map.
        ReportLevel rootReportLevel = new ReportLevel(null, report.TopicReferents, report.Restrictions, new Referent[] { }, new Dictionary<Referent, AggregationFormula>(), report.ReferentDescs, null);
        
        m_list = new ResultData(new QuestionInspector(rootReportLevel), instanceSelections, engine);
        // Entity and Session start as fixed defaults and can be replaced through their setters.
        m_entity = "entity";
        m_session = "";
    }

    public InstanceSelectionParameterData ParameterData
    {
        get { return m_parameterData; }
        set { m_parameterData = value; }
    }

    public ResultData List
    {
        get { return m_list; }
        set { m_list = value; }
    }

    public string Entity
    {
        get { return m_entity; }
        set { m_entity = value; }
    }

    public string Session
    {
        get { return m_session; }
        set { m_session = value; }
    }
}

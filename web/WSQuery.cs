/*
 * Keeps one editable query for an engine and applies edits to it, with each edit returning a fresh
 * QueryData snapshot. The edit position is a cursor into the query's words: AddWord and RemoveWord
 * move it, and parameter values, filter formulas and row selections are applied to the word just
 * before it. Selections travel to the client keyed by database column name and are stored on the
 * word keyed by logical name. GetData and CreateMSReport both aggregate the query into a report
 * and analyze its structure, then either run it through the executor or write it through
 * MSRDLGenerator into bytes.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Data;
using Jalrelix.Utility;
using Jalrelix.Logic;
using Jalrelix.Reports;
using Jalrelix.Engines;
using Jalrelix.Querying;
using Jalrelix.MSRDLGeneration;
using Jalrelix.QueryViewing;
using Jalrelix.QuestionSemantics;
using NLIWS;
using Jalrelix;

public class WSQuery
{
    #region Members
    private ReparsingQuery m_query;
    private Engine m_engine;
    #endregion;

    public WSQuery(Engine engine)
    {
        m_engine = engine;
        Initialize(true);
    }

    public Engine Engine
    {
        get { return m_engine; }
    }

    private void Initialize(bool forceInit)
    {
        // The constructor passes true, so m_query is always set; GetQueryData(true) replaces the
        // current query with the engine's DefaultQuery.
        if (forceInit || m_query == null)
        {
            m_query = m_engine.QueryEngine.DefaultQuery;
        }
    }

    public QueryData GetQueryData(bool forceInit)
    {
        Initialize(forceInit);
        return new QueryData(m_query);
    }

    public QueryData RemoveWord() // removeWord
    {
       
        // EditPosition is kept within 0 to Count; with Count 3, RemoveWord at 0 and AddWord at 3
        // both return the query unchanged.
        if (m_query.EditPosition == 0)
            return new QueryData(m_query);

        m_query.EditPosition--;
        return new QueryData(m_query);
    }

    public QueryData AddWord() // addWord
    {
        if (m_query.EditPosition >= m_query.Count)
            return new QueryData(m_query);

        m_query.EditPosition++;
        return new QueryData(m_query);
    }

    public QueryData ApplyModification(QueryModificationData queryModificationData) // applyModification
    {
        foreach (var queryMod in m_query.Modifications())
        {
            // The client data is compared with data built from each modification the query
            // currently offers. Only the first equal one is applied, and when nothing matches, a
            // snapshot of the unchanged query is still returned.
            if (queryModificationData.Equals(new QueryModificationData(queryMod)))
            {
                m_query.ApplyModification(queryMod);
                return new QueryData(m_query);
            }
        }

        return new QueryData(m_query);
    }

    public QueryData SetQueryParameters(SimpleExpressionData[] queryParameterData) // applyQueryParameters
    {
        if (m_query.EditPosition > 0)
        {
            for (int i = 0; i < queryParameterData.Length; i++)
            {
                QueryParameter queryParameter = queryParameterData[i].ToQueryParameter();
                // Every parameter goes to the same word, the one just before the edit position;
                // the cast throws if that element is not a Word.
                Word word = (Word)m_query[m_query.EditPosition - 1];
                word.SetQueryParam(queryParameter.Title, queryParameter.CurrentValue);
            }

            m_query.MoveEditPositionToNonEmptyQueryMods();
        }

        return new QueryData(m_query);
    }
    
    public QueryData SetInstanceSelection(InstanceSelectionData instanceSelection)
    {
        // need to create a new formula out of all the expressions

        // NOTE - one before the edit word
        m_query.OneBeforeEditWord.FilterFormula = InstanceFilterFormula(instanceSelection);
        // The table's selections are keyed by database column name and are stored on the word
        // under logical names for Word.InstanceReferent; GetInstanceSelection reverses this
        // mapping.
        var selections = instanceSelection.List.Details.Table.GetSelections();

        m_query.OneBeforeEditWord.Selections = TableData.SelectionsToLogicalColumnNameSelections(selections, Word.InstanceReferent);

        return new QueryData(m_query);
    }

    private Formula InstanceFilterFormula(InstanceSelectionData instanceSelection)
    {
        // Stays null when there are no parameters or all of them are ParameterNotUsed; otherwise
        // the used parameters are joined in list order.
        Formula joinedSelections = null;
        
        InstanceSelectionParameterData selectionParameterData = instanceSelection.ParameterData;
        foreach (SimpleExpressionData exp in selectionParameterData.Parameters)
        {
            // ignore (all), or empty expressions
            if (exp.OperatorType != OperatorTypeEnum.ParameterNotUsed)
                joinedSelections = FormulaBuilder.CreateJoin(joinedSelections, exp.ToFormula());
        }
        return joinedSelections;
    }

    public InstanceSelectionData GetInstanceSelection()
    {
        if( m_query.EditPosition <= 0 )
            return new InstanceSelectionData();

        Word word = m_query.OneBeforeEditWord;
        if (!word.CanBeFiltered)
            return new InstanceSelectionData();

        // The report is built with TrueFormula, so it carries no filter; its columns are used to
        // map the stored logical names back to database column names.
        var report = word.Report(TrueFormula.GetInstance());
        
        // Lets convert the logical column names of the selections to db column names
        var reportColumns = report.ReportColumns;
        var instanceSelections = new List<IDictionary<string, object>>();
        foreach (var selection in word.Selections)
        {
            var instanceSelection = new Dictionary<string, object>();
            foreach (var key in selection.Keys)
            {
                var reportColumn = ReportColumn.Find(reportColumns, Word.InstanceReferent, key);
                instanceSelection[reportColumn.DbColumnName] = selection[key];
            }
            instanceSelections.Add(instanceSelection);
        }

        var instanceSelectionData = new InstanceSelectionData(report, word.FilterFormula, instanceSelections, m_engine);

        // we want to return the report, and the list of selections

        return instanceSelectionData;
    }

    public InstanceSelectionData RefreshInstanceSelection(InstanceSelectionData instanceSelection)
    {
        Formula formula = InstanceFilterFormula(instanceSelection);
        // The report is rebuilt from the current parameters, but nothing is stored on the word and
        // the selections passed on are null; SetInstanceSelection is the call that stores a
        // filter.
        var report = m_query.OneBeforeEditWord.Report(formula);
        // here, we make a client-side instance selection filter formula (based on db column names) for the parameter data
        // and return that in the new instance selection data, along with the new list
        return new InstanceSelectionData(report, formula, null, m_engine);
    }

    public QuestionInspector QuestionInspector
    {
        // A new inspector for the current query is requested from the engine on each access.
        get { return m_engine.QuestionInspector(m_query); }
    }

    public string Title
    {
        get { return m_query.ReportTitle; }
    }

    public DataSet GetData()
    {
        ReparsingQuery query = m_query;
        Jalrelix.Reports.Report report = Engine.StraightAggregateAnswer(query);

        ReportStructureAnalyzer analyzer = new ReportStructureAnalyzer();
        var reportLevel = analyzer.Analyze(report);
        var builder = new StructuredReportBuilder(reportLevel, query.ReportTitle);
        var structuredReport = builder.StructuredReport;

        var functionTerms = structuredReport.ReferentFunctionTerms();

        // Only the structured report's formula and function terms are passed to the executor.
        var dataSet = m_engine.Executor.Execute(new Jalrelix.QuerySpecification.DbQuerySpec(structuredReport.Formula, functionTerms));
        return dataSet;
    }

    public byte[] CreateMSReport(bool local)
    {
        ReparsingQuery query = m_query;
        Jalrelix.Reports.Report report = Engine.StraightAggregateAnswer(query);

        ReportStructureAnalyzer analyzer = new ReportStructureAnalyzer();
        var reportLevel = analyzer.Analyze(report);
        var builder = new StructuredReportBuilder(reportLevel, query.ReportTitle);
        var structuredReport = builder.StructuredReport;

        var msrdlGenerator = new MSRDLGenerator(structuredReport, m_engine.Executor);
        // local is set on the generator before Generate writes into the memory stream whose bytes
        // are returned.
        msrdlGenerator.LocalReport = local;

        MemoryStream ms = new MemoryStream();
        msrdlGenerator.Generate(ms);
        return ms.ToArray();
    }
}

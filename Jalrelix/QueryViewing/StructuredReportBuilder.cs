/*
 * Turns a report level into a StructuredReport with one grouping for a grand-total level and one
 * for each group-by referent, each with field presentations and graphs. The constructor fixes the
 * report level and builds its formula and report columns. It then fills per-referent tables in a
 * fixed order: group columns, value columns, a title-to-index map read from both, graphs read from
 * the value columns, and finally the groupings read from all of them. GraphValueInfo carries one
 * graphed value column with its label and units.
 */
using System;
using System.Collections.Generic;
using Jalrelix.Logic;
using Jalrelix.LogicProcessing;
using Jalrelix.Reports;
using Jalrelix.Utility;

namespace Jalrelix.QueryViewing {
  /// <summary>
  /// Represents GraphValueInfo
  /// </summary>
  public class GraphValueInfo {
    /// <summary>
    /// Returns the first info whose derived column name matches exactly (ordinal, case-sensitive),
    /// or null when none matches or the sequence is empty.
    /// </summary>
    public static object Find
      (IEnumerable<GraphValueInfo> graphValueInfos, string dbColumnName) {
      foreach (GraphValueInfo graphValueInfo in graphValueInfos) {
        if (graphValueInfo.ValueDbColumnName.Equals(dbColumnName))
          return graphValueInfo;
      }
      return null;
    }
    private ReferentFunctionTerm m_valueReferentFunctionTerm;
    private string m_label;
    private string m_unitsString;
    private bool m_isMarker;
    public GraphValueInfo
      (ReferentFunctionTerm dbValueReferentFunctionTerm,
       string label, string unitsString, bool isMarker) {
      m_valueReferentFunctionTerm = dbValueReferentFunctionTerm;
      m_label = label;
      m_unitsString = unitsString;
      m_isMarker = isMarker;
    }
    public ReferentFunctionTerm ValueReferentFunctionTerm {
      get { return m_valueReferentFunctionTerm; }
    }
    public string ValueDbColumnName {
      // Derived from the term on each access, so it always agrees with the term given to the
      // constructor.
      get {
        return ReportColumn.ReferentFunctionTermToDbColumnName
          (m_valueReferentFunctionTerm);
      }
    }
    public string Label {
      get { return m_label; }
    }
    public string UnitsString {
      get { return m_unitsString; }
    }
    public bool IsMarker {
      get { return m_isMarker; }
    }
    public override string ToString() {
      return "val col: " + ValueDbColumnName + " lab: " + m_label
        + " u: " + m_unitsString + " m: " + m_isMarker;
    }
  }
  /// <summary>
  /// Represents StructuredReportBuilder
  /// </summary>
  public class StructuredReportBuilder {
    private readonly ReportLevel m_reportLevel;
    private readonly string m_title;
    private readonly Formula m_formula;
    private readonly IEnumerable<ReferentDesc> m_referentDescs;
    private readonly IEnumerable<ReportColumn> m_reportColumns;
    private readonly IDictionary<Referent, IEnumerable<ReportColumn>>
      m_groupReportColumns;
    private readonly IDictionary<Referent, IEnumerable<ReportColumn>>
      m_valueReportColumns;
    private readonly IDictionary<Referent, IEnumerable<GraphInfo>>
      m_graphs;
    private readonly IDictionary<string, int> m_columnNameToIndex;
    private readonly StructuredReport m_result;
    public StructuredReportBuilder(ReportLevel reportLevel,
                                   string title) {
      // With children, only the first child is considered. It replaces this level only when it has
      // at least one group-by referent and each one has a main-description column in the child's
      // own report columns; otherwise this level is kept.
      if (reportLevel.Children.IsEmpty())
        m_reportLevel = reportLevel;
      else {
        ReportLevel reportChildLevel = reportLevel.Children.First();
        Pair<IEnumerable<ReferentDesc>, Formula> referentDescsAndFormula =
          reportChildLevel.Formula(reportChildLevel.AllGroupByReferents,
                                   reportChildLevel.TopicReferents);
        Formula formula = referentDescsAndFormula.Second;
        IEnumerable<ReportColumn> reportColumns =
          new ReportColumnsCollector
            (referentDescsAndFormula.First).Collect(formula);
        bool reportChildHasReportColumns =
          !reportChildLevel.GroupByReferents.IsEmpty();
        foreach (Referent groupByReferent
                   in reportChildLevel.GroupByReferents) {
          IEnumerable<ReportColumn> columns =
            ReportColumn.Find(reportColumns, groupByReferent,
                              new ColumnKindEnum[] { ColumnKindEnum.MainDescriptionField });
          if (columns.IsEmpty()) {
            reportChildHasReportColumns = false;
            break;
          }
        }
        if (reportChildHasReportColumns)
          m_reportLevel = reportChildLevel;
        else
          m_reportLevel = reportLevel;
      }
      m_title = title;
      // The final formula covers all group-by and all topic referents of the chosen level.
      Pair<IEnumerable<ReferentDesc>, Formula> referentDescsAndFormula2 =
        m_reportLevel.Formula(m_reportLevel.AllGroupByReferents,
                              m_reportLevel.AllTopicReferents);
      m_referentDescs = referentDescsAndFormula2.First;
      m_formula = referentDescsAndFormula2.Second;
      m_reportColumns =
        new ReportColumnsCollector(m_referentDescs).Collect(m_formula);
      m_groupReportColumns
        = new Dictionary<Referent, IEnumerable<ReportColumn>>();
      // The grand-total entry is added too, so lookups by every level in
      // GrandTotalAndAllGroupByReferents find a key.
      foreach (Referent groupByReferent in GrandTotalAndAllGroupByReferents) {
        IEnumerable<ReportColumn> columns =
          FindGroupReportColumns(groupByReferent);
        m_groupReportColumns[groupByReferent] = columns;
      }
      // The order matters: the index map reads both column tables, the graphs read the value
      // columns, and the report reads the index map and the graphs.
      m_valueReportColumns = ValueReportColumns();
      m_columnNameToIndex = BuildColumnIndexes();
      m_graphs = BuildGraphs();
      m_result = BuildStructuredReport();
    }
    public StructuredReport StructuredReport { get { return m_result; } }
    private List<ReportColumn> FindGroupReportColumns
      (Referent groupByReferent) {
      // Keeps the level's id-field columns and drops any that are also marked Error.
      List<ReportColumn> columns = new List<ReportColumn>();
      IEnumerable<ReportColumn> groupByColumns =
        ReportColumn.Find(m_reportColumns,
                          groupByReferent,
                          new ColumnKindEnum[] { ColumnKindEnum.IdField });
      foreach (ReportColumn column in groupByColumns)
        if (!column.IsOfKind(ColumnKindEnum.Error))
          columns.Add(column);
      return columns;
    }
    private IDictionary<Referent, IEnumerable<ReportColumn>>
      ValueReportColumns() {
      Dictionary<Referent, IEnumerable<ReportColumn>> valueReportColumns =
        new Dictionary<Referent, IEnumerable<ReportColumn>>();
      // The grand total gets the value columns dependent on an empty set of group-by referents.
      valueReportColumns[GrandTotalReferent] =
        FindValueReportColumns(new Referent[0]);
      // The prefix grows with each referent, so a level's columns are those dependent on it and
      // every level above it. Example: with [A, B], A gets columns for [A] and B for [A, B]. The
      // same list is extended after each call, so each call finishes using it before the next Add.
      List<Referent> groupByReferents = new List<Referent>();
      foreach (Referent groupByReferent in m_reportLevel.AllGroupByReferents) {
        groupByReferents.Add(groupByReferent);
        valueReportColumns[groupByReferent] =
          FindValueReportColumns(groupByReferents);
      }
      return valueReportColumns;
    }
    private IEnumerable<ReportColumn> FindValueReportColumns
      (IEnumerable<Referent> groupByReferents) {
      List<Referent> dependentReferents = new List<Referent>();
      // Dependencies and free referents are collected again from the same formula for every level.
      Dictionary<Referent, List<Set<Referent>>> collectedDependencies =
        new DependencyCollector().Collect(m_formula);
      IEnumerable<Referent> mentionedReferents =
        new FreeReferentsCollector().Collect(m_formula);
      // A referent is taken once, and only if DependencyCollector reports it dependent on all the
      // given group-by referents.
      foreach (Referent referent in mentionedReferents)
        if (!dependentReferents.Contains(referent)
            && DependencyCollector.IsDependentOnAll
            (referent, groupByReferents, collectedDependencies))
          dependentReferents.Add(referent);
      List<ReportColumn> columns = new List<ReportColumn>();
      foreach (Referent referent in dependentReferents) {
        // A column qualifies if it has at least one listed kind, and is then dropped if it is also
        // an outer value or an error.
        IEnumerable<ReportColumn> columns0 =
          ReportColumn.FindIfSatisfiesOne(m_reportColumns,
                                          referent,
                                          new ColumnKindEnum[] {
                                            ColumnKindEnum.Fact,
                                            ColumnKindEnum.Determined,
                                            default(ColumnKindEnum) });
        foreach (ReportColumn reportColumn in columns0) {
          if (!reportColumn.ColumnKinds.Contains(ColumnKindEnum.OuterValue)
              && !reportColumn.ColumnKinds.Contains(ColumnKindEnum.Error)) {
            columns.Add(reportColumn);
          }
        }
      }
      return columns;
    }
    private IDictionary<string, int> BuildColumnIndexes() {
      // Indices are assigned by title, first for the group columns of every level and then for the
      // value columns. The first occurrence of a title fixes its index, and later columns with
      // that title share it. Example: group title Id, plus value titles Total for the grand total
      // and Total, Count for a level, gives Id 0, Total 1, Count 2.
      int colIndex = 0;
      Dictionary<string, int> indexes = new Dictionary<string, int>();
      foreach
        (Referent groupByReferent in GrandTotalAndAllGroupByReferents) {
        foreach (ReportColumn column in m_groupReportColumns[groupByReferent])
          if (!indexes.ContainsKey(column.Title)) {
            indexes[column.Title] = colIndex;
            colIndex++;
          }
      }
      foreach
        (Referent groupByReferent in GrandTotalAndAllGroupByReferents) {
        foreach (ReportColumn column in m_valueReportColumns[groupByReferent])
          if (!indexes.ContainsKey(column.Title)) {
            indexes[column.Title] = colIndex;
            colIndex++;
          }
      }
      return indexes;
    }
    private IDictionary<Referent, IEnumerable<GraphInfo>> BuildGraphs() {
      Dictionary<Referent, IEnumerable<GraphInfo>> graphs =
        new Dictionary<Referent, IEnumerable<GraphInfo>>();
      // Only group-by referents get graphs; BuildGroupings shows each one under the level above
      // it.
      foreach (Referent groupByReferent in m_reportLevel.AllGroupByReferents)
        graphs[groupByReferent] = BuildGraphs(groupByReferent);
      return graphs;
    }
    private IEnumerable<GraphInfo> BuildGraphs(Referent groupByReferent) {
      IEnumerable<GraphValueInfo> valueInfos =
        BuildGraphValueInfos(groupByReferent);
      if (valueInfos.IsEmpty()) {
        return new GraphInfo[] { };
      }
      // The graph has a single axis, built from the level's id terms and its main-description
      // column, falling back to an id column.
      List<GraphAxisInfo> axinfos = new List<GraphAxisInfo>();
      IEnumerable<ReferentFunctionTerm> pseudoIdTerms =
        FindIdTerms(groupByReferent);
      ReportColumn groupByColumn =
        FindMainDescriptionReportColumn(groupByReferent);
      axinfos.Add(new GraphAxisInfo(pseudoIdTerms,
                                    groupByColumn.Term,
                                    groupByColumn.Title,
                                    groupByColumn.Format));
      GraphInfo[] graphInfos = new GraphInfo[] {
        new GraphInfo(axinfos, valueInfos)
      };
      return graphInfos;
    }
    private IEnumerable<GraphValueInfo> BuildGraphValueInfos
      (Referent groupByReferent) {
      List<GraphValueInfo> valueInfos = new List<GraphValueInfo>();
      foreach (ReportColumn reportColumn
               in m_valueReportColumns[groupByReferent]) {
        // IsMarker is false for every value built here.
        valueInfos.Add(new GraphValueInfo(reportColumn.Term,
                                          reportColumn.Title,
                                          reportColumn.UnitsString,
                                          false));
      }
      return valueInfos;
    }
    private StructuredReport BuildStructuredReport() {
      IEnumerable<Grouping> groupings = BuildGroupings();
      StructuredReport structuredReport
        = new StructuredReport(m_formula,
                               groupings,
                               m_title);
      return structuredReport;
    }
    private IEnumerable<Grouping> BuildGroupings() {
      List<Grouping> resultGroupings = new List<Grouping>();
      foreach (Referent groupByReferent in GrandTotalAndAllGroupByReferents) {
        // The list is rebuilt on each access. With no group-by referents, the last entry is a new
        // grand-total instance, so this test then depends on Referent's Equals.
        bool isDetail = groupByReferent.Equals
          (GrandTotalAndAllGroupByReferents.Last(null));
        IEnumerable<ReferentFunctionTerm> idTerms = FindIdTerms(groupByReferent);
        IEnumerable<FieldPresentation> fieldPresentations =
          CreateGroupFieldPresentations(groupByReferent, isDetail);
        ReportColumn groupByColumn =
          FindMainDescriptionReportColumn(groupByReferent);
        IEnumerable<GraphInfo> graphs = new GraphInfo[]{};
        // A non-detail level shows the graphs of the level after it: the grand total shows the
        // first group-by level's graph, and the detail level shows none.
        if (!isDetail) {
          Referent nextReferent =
            GrandTotalAndAllGroupByReferents.Follows(groupByReferent, null);
          graphs = m_graphs[nextReferent];
        }
        // A level with neither fields nor graphs yields no grouping, so there may be fewer
        // groupings than levels.
        if (!fieldPresentations.IsEmpty() || !graphs.IsEmpty()) {
          Grouping grouping0 =
            new Grouping(groupByColumn == null
                         ? "Grand Total" : groupByColumn.Title,
                         idTerms,
                         TrueFormula.GetInstance(),
                         new StructuredReport[] { },
                         new Aggregation[] { },
                         fieldPresentations,
                         graphs);
          resultGroupings.Add(grouping0);
        }
      }
      return resultGroupings;
    }
    private IEnumerable<FieldPresentation> CreateGroupFieldPresentations
      (Referent groupByReferent, bool isDetail) {
      List<FieldPresentation> result = new List<FieldPresentation>();
      foreach (ReportColumn column in m_groupReportColumns[groupByReferent]) {
        FieldPresentation fp0 = CreateFieldPresentation(isDetail, column);
        result.Add(fp0);
      }
      foreach (ReportColumn column in m_valueReportColumns[groupByReferent]) {
        FieldPresentation fp0 = CreateFieldPresentation(isDetail, column);
        result.Add(fp0);
      }
      return result;
    }
    private FieldPresentation CreateFieldPresentation
      (bool isDetail, ReportColumn reportColumn) {
      // Detail-level fields go to the detail section and all others to the header; the index
      // lookup finds every title because BuildColumnIndexes registered all group and value
      // columns.
      FieldPresentation result =
        new FieldPresentation(reportColumn.Term,
                              reportColumn.Title,
                              reportColumn.Format,
                              reportColumn.Alignment,
                              isDetail
                              ? SectionEnum.Detail : SectionEnum.Header,
                              m_columnNameToIndex[reportColumn.Title],
                              0);
      return result;
    }
    private IEnumerable<Referent> GrandTotalAndAllGroupByReferents {
      get {
        List<Referent> result = new List<Referent>();
        // The grand total comes first, so the groupings run from it down to the detail level.
        result.Add(GrandTotalReferent);
        result.AddRange(m_reportLevel.AllGroupByReferents);
        return result;
      }
    }
    private IEnumerable<ReferentFunctionTerm> FindIdTerms
      (Referent groupByReferent) {
      IEnumerable<ReferentFunctionTerm> result =
        ReportColumn.ToTerms
        (ReportColumn.Find(m_reportColumns, groupByReferent,
                           new ColumnKindEnum[] { ColumnKindEnum.IdField }));
      return result;
    }
    private ReportColumn FindMainDescriptionReportColumn
      (Referent groupByReferent) {
      // Prefers a main-description column, then an id column, and returns null when neither
      // exists.
      IEnumerable<ReportColumn> result =
        ReportColumn.Find(m_reportColumns,
                          groupByReferent,
                          new ColumnKindEnum[] { ColumnKindEnum.MainDescriptionField });
      if (result.IsEmpty())
        result =
          ReportColumn.Find(m_reportColumns,
                            groupByReferent,
                            new ColumnKindEnum[] { ColumnKindEnum.IdField });
      ReportColumn groupByColumn = result.First(null);
      return groupByColumn;
    }
    private Referent GrandTotalReferent {
      get {
        // A new referent is created on each access. Tables keyed by one instance are read through
        // later instances, so those lookups rely on Referent's equality and hashing.
        return new Referent("", -1);
      }
    }
  }
}

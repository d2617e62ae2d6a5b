using System;
using System.Collections.Generic;
using System.Data;
using Jalrelix.DatabaseMappings;
using Jalrelix.DomainModelling;
using Jalrelix.FormulaExecution;
using Jalrelix.QueryProcessing;
using Jalrelix.QuerySpecification;
using Jalrelix.QueryViewing;
using Jalrelix.Querying;
using Jalrelix.RelationalAlgebra;
using Jalrelix.Reports;

namespace Jalrelix.Engines
{
  /// <summary>
  /// Base of every domain setup. A setup fills the domain model and one database mapping, then
  /// calls <see cref="InitializeQueryEngine"/> and <see cref="InitializeExecutor"/>; the engine
  /// then turns questions into reports and runs reports against the database.
  /// </summary>
  public abstract class Engine
  {
    #region Fields

    /// <summary>
    /// Set by the setup before InitializeQueryEngine.
    /// </summary>
    protected DomainModel m_domainModel;

    /// <summary>
    /// Set by setups over a cube; used when no relational mapping is set.
    /// </summary>
    protected MDXMapping m_mdxMapping;

    /// <summary>
    /// Set by setups over a relational database.
    /// </summary>
    protected RelAlgMapping m_relAlgMapping;

    private bool m_isSymmetrics;
    private QueryEngine m_queryEngine;
    private IReportExecutor m_executor;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// The flag selects the symmetric wording of the grammar ("[measure] for each [grouping]").
    /// </summary>
    protected Engine(bool isSymmetrics)
    {
      m_isSymmetrics = isSymmetrics;
    }

    #endregion Constructors

    #region Properties

    public QueryEngine QueryEngine
    {
      get { return m_queryEngine; }
    }

    public IReportExecutor Executor
    {
      get { return m_executor; }
    }

    #endregion Properties

    #region Initialization

    /// <summary>
    /// Generates the grammar of the domain model and the parser for it.
    /// </summary>
    protected void InitializeQueryEngine()
    {
      m_queryEngine = new QueryEngine(m_domainModel, m_isSymmetrics);
    }

    /// <summary>
    /// A relational mapping is run as SQL, otherwise the cube mapping is run as MDX.
    /// </summary>
    protected void InitializeExecutor(string connectionString)
    {
      if (m_relAlgMapping != null)
      {
        m_executor = new RelAlgReportExecutor(m_relAlgMapping, connectionString);
      }
      else
      {
        m_executor = new MDXReportExecutor(m_mdxMapping, connectionString);
      }
    }

    /// <summary>
    /// Maps every relation between two mapped entities to the row set that joins the id columns
    /// of both ends, found through the join set. Relations whose head or modifier has no unary
    /// mapping get none.
    /// </summary>
    protected IEnumerable<BinaryPredicateRelAlgMapping> CreateBinaryMappings(PrefixedRowSets namedRowSets, JoinSet joinSet, List<UnaryPredicateRelAlgMapping> unaryMappings)
    {
      List<BinaryPredicateRelAlgMapping> ret = new List<BinaryPredicateRelAlgMapping>();
      foreach (UnaryPredicateRelAlgMapping headMapping in unaryMappings)
      {
        Entity entity = headMapping.UnaryPredicate as Entity;
        if (entity == null)
        {
          continue;
        }
        foreach (Relation relation in entity.AsHeadRealtions)
        {
          UnaryPredicateRelAlgMapping modifierMapping = UnaryPredicateRelAlgMapping.Find(unaryMappings, relation.ModifierUnaryPredicate);
          if (modifierMapping != null)
          {
            BinaryPredicateRelAlgMapping.AddNew(ret, namedRowSets, joinSet, relation, headMapping, modifierMapping);
          }
        }
      }
      return ret;
    }

    #endregion Initialization

    #region Questions and Reports

    /// <summary>
    /// The report of the question as it stands, with its aggregations and groupings and no
    /// measures added.
    /// </summary>
    public Report StraightAggregateAnswer(ReparsingQuery query)
    {
      return new QueryToReportConvertor(new QueryInfo(query.Semantics)).Report;
    }

    /// <summary>
    /// An inspector over the levels of the question's report, for the views of the answer.
    /// </summary>
    public QuestionInspector QuestionInspector(ReparsingQuery query)
    {
      ReportLevel reportLevel = new ReportStructureAnalyzer().Analyze(StraightAggregateAnswer(query));
      return new QuestionInspector(reportLevel);
    }

    /// <summary>
    /// Runs the report; the result columns are named by the report columns' database names.
    /// </summary>
    public DataSet Execute(Report report, bool suppressEmptyRows, bool collapseLevels)
    {
      DbQuerySpec spec = new QuerySpecificationBuilder(report, suppressEmptyRows, collapseLevels).RawQuerySpec;
      return m_executor.Execute(spec);
    }

    #endregion Questions and Reports
  }
}

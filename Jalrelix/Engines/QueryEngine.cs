using System;
using System.Collections.Generic;
using Jalrelix.DomainModelling;
using Jalrelix.GrammarGeneration;
using Jalrelix.Parsing;
using Jalrelix.Querying;
using Jalrelix.Syntax;

namespace Jalrelix.Engines
{
  /// <summary>
  /// The language side of an engine: the grammars generated from a domain model, the LR(1)
  /// parser of the parsing grammar and the query config. Every query starts as the default query.
  /// </summary>
  public class QueryEngine
  {
    #region Fields

    private GrammarGenerator m_grammarGenerator;
    private Parser m_parser;
    private QueryConfig m_queryConfig;
    private List<string> m_defaultSurfaceForms = new List<string>();

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Generates both grammars and builds the parsing tables, which is the costly part of setting
    /// up an engine. The flag selects the symmetric wording of the grammar.
    /// </summary>
    public QueryEngine(DomainModel domainModel, bool isSymmetrics)
    {
      GrammarConfig grammarConfig = new GrammarConfig(new InflectorConfig(), isSymmetrics);
      m_grammarGenerator = new GrammarGenerator(domainModel, grammarConfig);
      m_parser = new Parser(new LR1ParsingTables(m_grammarGenerator.ParsingGrammar));
      m_queryConfig = new QueryConfig(domainModel, grammarConfig, null, null);

      // The default query holds only the placeholders of the top production: what to show and
      // the grouping, and with the symmetric wording also the time limit, whose "[time period]"
      // is the time period placeholder entity of the domain.
      m_defaultSurfaceForms.Add(grammarConfig.ChooseShow);
      m_defaultSurfaceForms.Add(grammarConfig.Per);
      m_defaultSurfaceForms.Add(grammarConfig.ChooseGroupBy);
      if (isSymmetrics)
      {
        m_defaultSurfaceForms.Add(grammarConfig.LimitTo);
        m_defaultSurfaceForms.Add(grammarConfig.ChooseTimeLimitTo);
      }
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// A new query of the placeholder words on each read, so every session edits its own query.
    /// </summary>
    public ReparsingQuery DefaultQuery
    {
      get { return new ReparsingQuery(m_parser, m_grammarGenerator.ExampleGrammar, m_queryConfig, m_defaultSurfaceForms); }
    }

    #endregion Properties
  }
}

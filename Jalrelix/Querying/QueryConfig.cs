/*
 * Holds a domain model, a grammar config, an inflector built from that config, and sets of
 * excluded entities and relations. It answers the questions asked when a query is edited: whether
 * a word or category is a conjunction, list element or allowed frame category; whether a frame
 * deletion, replacement or insertion is allowed; and whether a query's semantics is acceptable.
 * The exclusions are fixed at construction. IsSemanticsValid runs its checks in turn on a
 * QueryInfo built from the semantics and returns false at the first one that fails.
 */
using System;
using System.Collections.Generic;

using Jalrelix.Syntax;
using Jalrelix.DomainModelling;
using Jalrelix.GrammarGeneration;
using Jalrelix.QuestionSemantics;
using Jalrelix.Logic;
using Jalrelix.Utility;
using Jalrelix.Reports;
using Jalrelix.QueryProcessing;

namespace Jalrelix.Querying {
  public class QueryConfig {
	private DomainModel m_domainModel;
	private GrammarConfig m_grammarConfig;
	private Inflector m_inflector;
	/// <summary>
	/// These sets start empty, so a null argument to the constructor excludes nothing.
	/// </summary>
	private Set<Entity> m_excludeEntity = new Set<Entity>();
	private Set<Relation> m_excludeRelation = new Set<Relation>();

	public QueryConfig(DomainModel domainModel, GrammarConfig grammarConfig,
	    IEnumerable<Entity> excludeEntity, IEnumerable<Relation> excludeRelation) {
	  m_domainModel = domainModel;
	  if (excludeEntity != null) m_excludeEntity.AddRange(excludeEntity);
	  if (excludeRelation != null) m_excludeRelation.AddRange(excludeRelation);
	  m_grammarConfig = grammarConfig;
	  // grammarConfig must not be null, since its InflectorConfig is read here.
	  m_inflector = new Inflector(m_grammarConfig.InflectorConfig);
	}

	public QueryConfig SetExcludeEntitiesAndRelations(IEnumerable<Entity> entities, IEnumerable<Relation> relations) {
	  // Returns a new config whose exclusions replace the old ones rather than adding to them. The
	  // domain model and grammar config are shared.
	  return new QueryConfig(m_domainModel, m_grammarConfig, entities, relations);
	}

	public GrammarConfig GrammarConfig {
	  get { return m_grammarConfig; }
	}

	/// <summary>
	/// Fixed limit checked by IsSemanticsValid: a query with 201 relative-clause heads is rejected,
	/// while one with 200 passes.
	/// </summary>
	public int MaxRelCCount {
	  get { return 200; }
	}

	public int MaxQuantifierCount {
	  get { return 200; }
	}

	/// <summary>
	/// Returns null for an unknown entity name. A verb base form is given only when the entity has
	/// a verb; otherwise the noun base form is returned, even when a verb was asked for.
	/// </summary>
	public string FindWordBaseForm(string entityName, PartOfSpeechEnum partOfSpeech) {
	  Entity entity = m_domainModel.FindEntity(entityName);
	  if (entity == null) return null;
	  if (partOfSpeech == PartOfSpeechEnum.Verb && entity.Verb != null)
		return m_inflector.Inflect(entity.Verb, SyntacticCategory.EnglishVerbBase, SyntacticCategory.EnglishVerbBase);
	  return m_inflector.Inflect(entity.Noun, SyntacticCategory.EnglishNounBase, SyntacticCategory.EnglishNounBase);
	}

	public IEnumerable<IWord> ExampleConjunctions() {
	  List<IWord> list = new List<IWord>();
	  foreach (string exampleConjunction in m_grammarConfig.ExampleConjunctions)
		list.Add(new Word(exampleConjunction, "Conjunction", false, null, PartOfSpeechEnum.Any, null, null, null, null));
	  return list;
	}

	public bool IsListConjuction(IWord word) {
	  // Matches the word's base surface form against the configured conjunctions.
	  return CollectionMethods.Contains(m_grammarConfig.Conjunctions, word.BaseSurfaceForm);
	}

	public bool IsListElement(string category) {
	  return CollectionMethods.Contains(m_grammarConfig.ListElementCategories, category);
	}

	public bool IsValidQueryFrameCategory(string category) {
	  // Checks against ReplaceableWithCategories, the same list IsValidReplacement uses for the
	  // new frame.
	  return CollectionMethods.Contains(m_grammarConfig.ReplaceableWithCategories, category);
	}

	public bool IsValidDeletion(IList<IWord> prefix, IQueryFrame queryFrame, IList<IWord> suffix) {
	  // Every deletion is accepted.
	  return true;
	}

	public bool IsValidReplacement(IList<IWord> prefix, IQueryFrame queryFrame, IList<IWord> suffix, IFrame newFrame) {
	  // Both tests must hold: the new frame's syntactic category must be in
	  // ReplaceableWithCategories, and the replaced frame's must be in ReplaceableCategories. The
	  // prefix and suffix are not used.
	  return CollectionMethods.Contains(m_grammarConfig.ReplaceableWithCategories, newFrame.SyntacticCategory) &&
		  CollectionMethods.Contains(m_grammarConfig.ReplaceableCategories, queryFrame.SyntacticCategory);
	}

	public bool IsValidInsertion(IList<IWord> prefix, IFrame insertion, IList<IWord> suffix, IEnumerable<IQueryFrame> queryFrames) {
	  // Only the inserted frame's syntactic category decides the result.
	  return CollectionMethods.Contains(m_grammarConfig.InsertableCategories, insertion.SyntacticCategory);
	}

	public bool IsSemanticsValid(Semantics semantics) {
	  QueryInfo queryInfo = new QueryInfo(semantics);

	  // Check if every quantifier applicable to single multiplicity truly is using an aggregator.
	  foreach (Referent referent in queryInfo.EntityReferents()) {
		// The code works out whether this quantifier really applies to a single item and rejects
		// the query if the referent's markings disagree.
		if (queryInfo.HasQuantifier(referent)) {
		  bool isMarkedApliccableToManyMultiplicity = queryInfo.IsApplicableToMultiplicityOfMany(referent);
		  bool isMarkedApliccableToOneMultiplicity = queryInfo.IsApplicableToMultiplicityOfOne(referent);
		  bool actuallyApplicableToOneMultiplicity = true;
		  Entity entity = queryInfo.Entity(referent);
		  ColumnDef countColumn = (ColumnDef)ReferentFunction.GetCount(entity.ReferentFunctions); // must exist for a quantifier
		  // If the entity's count column is not an aggregation, single multiplicity is ruled out.
		  if (!countColumn.IsOfKind(ColumnKindEnum.Aggregation)) actuallyApplicableToOneMultiplicity = false;
		  Referent headReferent = queryInfo.HeadThatImpliesMultiplicityOfOne(referent);
		  // With no implying head, or with the main head itself, the quantifier counts as applying
		  // to many.
		  if (headReferent == null || headReferent.Equals(Referent.Head)) {
			actuallyApplicableToOneMultiplicity = false;
		  }
		  else {
			// If head that modifies this is applied to a subject that implies multiplicity of one (e.g. an identifier), then this is fine too
			if (actuallyApplicableToOneMultiplicity) {
			  Referent implyingReferent = queryInfo.HeadThatImpliesMultiplicityOfOne(headReferent);
			  if (implyingReferent == null) actuallyApplicableToOneMultiplicity = false;
			}
		  }
		  // A computed "one" needs the one-marking, and a computed "many" needs the many-marking.
		  if (actuallyApplicableToOneMultiplicity && !isMarkedApliccableToOneMultiplicity) return false;
		  if (!actuallyApplicableToOneMultiplicity && !isMarkedApliccableToManyMultiplicity) return false;
		}
	  }

	  // Count number of relative clauses
	  int relCCount = 0;
	  int quantifierCount = 0;
	  // Counts run over all referents, not only entity referents.
	  foreach (Referent referent in queryInfo.Referents()) {
		if (queryInfo.IsRelativeClauseHead(referent)) relCCount++;
		if (queryInfo.IsQuantifier(referent)) quantifierCount++;
	  }
	  if (relCCount > MaxRelCCount) return false;
	  if (quantifierCount > MaxQuantifierCount) return false;

	  // All resulting entities must be unique
	  IEnumerable<Entity> topicEntities = queryInfo.TopicEntities();
	  // Topic, group-by and limit-to entities are each checked separately. Duplicates across the
	  // three lists are allowed.
	  if (!AreEntitiesUnique(topicEntities)) return false;
	  IEnumerable<Entity> groupByEntities = queryInfo.GroupByEntities();
	  if (!AreEntitiesUnique(groupByEntities)) return false;
	  IEnumerable<Entity> limitToEntities = queryInfo.LimitToEntities();
	  if (!AreEntitiesUnique(limitToEntities)) return false;

	  // Check if query choose clauses can be properly generated
	  foreach (Referent referent in queryInfo.TopicReferents) {
		IEnumerable<Entity> possibleGroupByEntities = PermissibleGroupBys(queryInfo, referent);
		if (!CollectionMethods.IsSubsetOf(groupByEntities, possibleGroupByEntities)) return false;
		if (!CollectionMethods.IsSubsetOf(limitToEntities, possibleGroupByEntities)) return false;
	  }

	  // Using any excluded entity or relation anywhere in the query rejects it.
	  if (CollectionMethods.Intersect(queryInfo.Entities(), m_excludeEntity).Count > 0) return false;
	  if (CollectionMethods.Intersect(queryInfo.Relations(), m_excludeRelation).Count > 0) return false;

	  return true;
	}

	/// <summary>
	/// Collects the referent's own GroupByEntities if it is an entity, plus those of its modifiers,
	/// recursively. The set drops repeats.
	/// </summary>
	private IEnumerable<Entity> PermissibleGroupBys(QueryInfo queryInfo, Referent referent) {
	  Set<Entity> result = new Set<Entity>();
	  if (queryInfo.IsEntity(referent)) result.AddRange(queryInfo.Entity(referent).GroupByEntities);
	  foreach (Referent modReferent in queryInfo.Modifiers(referent))
		result.AddRange(PermissibleGroupBys(queryInfo, modReferent));
	  return result;
	}

	/// <summary>
	/// Entities fail this check if the same entity appears twice, or if two entities have the same
	/// noun and verb key. For example, noun "item" with verb "sell" gives "item#sell".
	/// </summary>
	private bool AreEntitiesUnique(IEnumerable<Entity> entities) {
	  if (CollectionMethods.DoesContainDuplicates(entities)) return false;
	  List<string> names = new List<string>();
	  foreach (Entity entity in entities)
		names.Add(ObjectMethods.SafeToString(entity.Noun).Replace("#", "##") + "#" + ObjectMethods.SafeToString(entity.Verb).Replace("#", "##"));
	  return !CollectionMethods.DoesContainDuplicates(names);
	}

	public bool IsAggregator(IWord word) {
	  // This is a case-sensitive substring test: any base form containing "N" or "average" counts.
	  return word.BaseSurfaceForm.Contains("N") || word.BaseSurfaceForm.Contains("average");
	}

	/// <summary>
	/// Each ending is tried once, in array order, and the text is trimmed after each removal.
	/// Because "AndThat ChooseThat" is tried before a lone ChooseThat, the pair is removed together
	/// and AndThat is not left behind.
	/// </summary>
	internal string RemoveUselessEnding(string replacementSurfaceForm) {
	  IEnumerable<string> uselessEndings = new string[] { m_grammarConfig.AndShow + " " + m_grammarConfig.ChooseShow,
		  m_grammarConfig.AndGroupBy + " " + m_grammarConfig.ChooseGroupBy,
		  m_grammarConfig.AndLimitTo + " " + m_grammarConfig.ChooseLimitTo,
		  m_grammarConfig.AndThat + " " + m_grammarConfig.ChooseThat,
		  m_grammarConfig.ChooseThat,
		  m_grammarConfig.LimitTo + " " + m_grammarConfig.ChooseTimeLimitTo};
	  string result = replacementSurfaceForm;
	  foreach (string uselessEnding in uselessEndings) {
		if (result.EndsWith(uselessEnding))
		  result = result.Substring(0, result.Length - uselessEnding.Length).Trim();
	  }
	  return result;
	}
  }
}

/*
 * Builds relative time-period entities, such as "last month" or "today", from an ordered list of
 * base time-level entities, and gives each one an MDX mapping. The constructor derives the specs,
 * copies the matching base entity for each spec using the spec's phrase as its noun, and then
 * copies relations onto those copies. UnaryPredicateMDXMappings pairs each spec with the base
 * mapping at the spec's index. Base mappings must therefore come in the same order as the base
 * entities.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Jalrelix.DatabaseMappings;
using Jalrelix.DomainModelling;
using Jalrelix.Utility;
using Jalrelix.Logic;
using Jalrelix.MDXAlgebra;

namespace Jalrelix.Engines
{
  /// <summary>
  /// Position of a period relative to the current one; CreateTimeSpecs uses only Last, This and
  /// Next.
  /// </summary>
  public enum RelationshipToNowEnum
  {
    This,
    Last,
    OneBeforeLast,
    Next,
    OneAfterNext
  }

  public enum TimeIntervalTypeEnum
  {
    During,
    Before,
    After
  }

  public enum TimeLevelEnum
  {
    Year,
    Quarter,
    Month,
    Week,
    Day
  }

  public class TimeSetupHelper
  {
    /// <summary>
    /// Base entities in constructor order; a spec's TimeLevelIndex indexes both this list and the
    /// base mapping list.
    /// </summary>
    private IList<Entity> m_base;
    private IEnumerable<TimeSpec> m_timeSpecs;
    private Dictionary<TimeSpec, Entity> m_entities;

    public TimeSetupHelper(IList<Entity> baseEntities)
    {
      m_base = baseEntities.CreateList();
      m_timeSpecs = CreateTimeSpecs(baseEntities);
      m_entities = new Dictionary<TimeSpec, Entity>();
      foreach (var spec in m_timeSpecs)
      {
        m_entities[spec] = Copy(m_base[spec.TimeLevelIndex], spec.Noun);
      }
      // Second pass, run after every copy exists: each base entity's relations are copied onto its
      // copies.
      foreach (var spec in m_timeSpecs)
      {
        Entity entity = m_entities[spec];
        Entity baseEntity = m_base[spec.TimeLevelIndex];
        Entity.CopyRelations(baseEntity, entity);
      }
    }

    /// <summary>
    /// Yields three specs per base entity, in the order Last, This, Next, all with interval During;
    /// two base entities give six specs with TimeLevelIndex 0,0,0,1,1,1.
    /// </summary>
    private IEnumerable<TimeSpec> CreateTimeSpecs(IList<Entity> baseEntities)
    {
      List<TimeSpec> ret = new List<TimeSpec>();
      for (int i = 0; i < baseEntities.Count; i++)
      {
        Entity entity = baseEntities[i];
        foreach (RelationshipToNowEnum relationshipToNow in new RelationshipToNowEnum[] { RelationshipToNowEnum.Last, RelationshipToNowEnum.This, RelationshipToNowEnum.Next })
        {
          foreach (TimeIntervalTypeEnum timeIntervalType in new TimeIntervalTypeEnum[] { TimeIntervalTypeEnum.During })
          {
            string phrase = null;
            // A noun of "day" in any letter case gets yesterday, today or tomorrow instead of a
            // generated phrase.
            if (entity.Noun.ToLower().Equals("day"))
            {
              switch (relationshipToNow)
              {
                case RelationshipToNowEnum.This:
                  phrase = "today";
                  break;
                case RelationshipToNowEnum.Last:
                  phrase = "yesterday";
                  break;
                case RelationshipToNowEnum.Next:
                  phrase = "tomorrow";
                  break;
                default:
                  break;
              }
            }
            // Other nouns get the relationship followed by the noun, lowercased; for example, Last
            // with the noun "Month" gives "last month".
            if (phrase == null)
            {
              phrase = "";
              if (!timeIntervalType.Equals(TimeIntervalTypeEnum.During))
              {
                phrase = timeIntervalType.ToString() + " ";
              }
              phrase += relationshipToNow.ToString();
              phrase = phrase + " " + entity.Noun;
              phrase = phrase.ToLower();
            }
            TimeSpec spec = new TimeSpec(i, relationshipToNow, timeIntervalType, phrase);
            ret.Add(spec);
          }
        }
      }
      return ret;
    }

    public IEnumerable<Entity> Entities
    {
      get { return m_entities.Values; }
    }

    public IEnumerable<UnaryPredicateMDXMapping> UnaryPredicateMDXMappings(IList<UnaryPredicateMDXMapping> baseMappings, ITimeConvertor timeConvertor)
    {
      // Each supplied mapping must predicate on the base entity at the same index; more mappings
      // than base entities are rejected.
      for (int i = 0; i < baseMappings.Count; i++)
      {
        if (i >= m_base.Count)
        {
          throw new ArgumentException("Too many base mappings were supplied to time setup helper.");
        }
        if (!m_base[i].Equals(baseMappings[i].UnaryPredicate))
        {
          throw new ArgumentException("Base mappings have to correspond to base entities for time setup helper.");
        }
      }
      List<UnaryPredicateMDXMapping> ret = new List<UnaryPredicateMDXMapping>();
      foreach (TimeSpec spec in m_timeSpecs)
      {
        Entity entity = m_entities[spec];
        UnaryPredicateMDXMapping m = baseMappings[spec.TimeLevelIndex];
        // The expression factory needs a single proper level, so an id level that is a dimension
        // or hierarchy is rejected.
        MDXLevelProperDesc idLevel = m.IdLevels.TheOne() as MDXLevelProperDesc;
        if (idLevel == null)
        {
          throw new ArgumentException("Base mappings have to define a single id level that is a proper level (i.e. not a dimension or hierarchy):" + m.ToString());
        }
        // The new mapping keeps the base mapping's id levels and referent function mappings, but
        // predicates on the copied entity.
        UnaryPredicateMDXMapping uMapping = new UnaryPredicateMDXMapping(entity, m.IdLevels, new TimeMDXExpressionFactory(spec, idLevel, timeConvertor), m.ReferentFunctionMDXMappings);
        ret.Add(uMapping);
      }
      return ret;
    }

    /// <summary>
    /// Builds a new entity named by the phrase, with the base entity's rank, properties and
    /// referent functions.
    /// </summary>
    private static Entity Copy(Entity entity, string noun)
    {
      Dictionary<EntityPropertyKeyEnum, object> p = new Dictionary<EntityPropertyKeyEnum, object>();
      p.AddRange(entity.Properties);
      // Marks the copy as a specific time period (one period counted from now), no longer generic.
      p[EntityPropertyKeyEnum.IsSpecificTimePeriod] = true;
      p[EntityPropertyKeyEnum.IsGenericTimePeriod] = false;
      return new Entity(null, noun, null, entity.Rank, p, entity.ReferentFunctions);
    }
  }
}

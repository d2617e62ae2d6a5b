/*
 * Describes an MDX query over one cube, made of a constraint expression, a level constraint, named
 * member definitions and the free referents, and turns it into an MDXStatement on request. The
 * constructor passes the supplied member definitions through MDXOptimizer once and keeps the
 * result. MDXStatement works on a copy of those definitions, adds readable measure aliases for the
 * requested columns, optionally adds empty-group suppression, and builds the level list. Levels
 * come from the free referents' dimensions and the grouping, may be collapsed with the optimizer,
 * and end up as one level per dimension.
 */
#region
using System;
using System.Collections;
using System.Collections.Generic;
using Jalrelix.Logic;
using Jalrelix.MDXAlgebra;
using Jalrelix.Utility;

#endregion

namespace Jalrelix.DatabaseConversion
{
  public class MDXReport
  {
    /// <summary>
    /// Joins the referent's text and the function name into internal measure names, so referent r
    /// with function Amount gives the member [Measures] named r/MDX/Amount before quoting.
    /// </summary>
    private const string MeasureSeparator = "/MDX/";
    private string                               m_cubeName;
    private MDXLevelConstraint                   m_levelConstraint;
    private MDXExpression                        m_constraint;
    /// <summary>
    /// Filled once in the constructor and not changed afterwards; MDXStatement adds its aliases to
    /// a copy, so repeated calls start from the same definitions.
    /// </summary>
    private Dictionary<MDXMemberExpression, MDXMemberDef> m_memberToMemberDef = new Dictionary<MDXMemberExpression, MDXMemberDef>();
    /// <summary>
    /// Own copy of the referents the report may group by; MDXStatement rejects grouping terms whose
    /// referent is not listed here, and IdLevels draws its levels from it.
    /// </summary>
    private List<Referent>                       m_freeReferents      = new List<Referent>();

    /// <summary>
    /// Entries of the second map win: the result starts as a copy of it, and a key from the first
    /// map is added only when the result has no value for it or holds null. For example, first
    /// {A:x, B:y} and second {B:z} give {A:x, B:z}.
    /// </summary>
    public static IDictionary<MDXMemberExpression, MDXMemberDef> Merge(IDictionary<MDXMemberExpression, MDXMemberDef> memberToMemberDef1, IDictionary<MDXMemberExpression, MDXMemberDef> memberToMemberDef2)
    {
      Dictionary<MDXMemberExpression, MDXMemberDef> result = new Dictionary<MDXMemberExpression, MDXMemberDef>();
      result.AddRange(memberToMemberDef2);
      foreach(MDXMemberExpression memberExpression in memberToMemberDef1.Keys)
      {
        MDXMemberDef memberDef;
        result.TryGetValue(memberExpression, out memberDef);
        if (memberDef == null)
        {
          result[memberExpression] = memberToMemberDef1[memberExpression];
        }
      }
      return result;
    }

    /// <summary>
    /// Uses an always-true constraint, a new level constraint, and no member definitions or free
    /// referents.
    /// </summary>
    public MDXReport(string cubeName) : this(cubeName, new MDXLevelConstraint(), new Dictionary<MDXMemberExpression, MDXMemberDef>(), new MDXConstant(true), new List<Referent>())
    {
    }

    public MDXReport(string cubeName, MDXLevelConstraint levelConstraint, IDictionary<MDXMemberExpression, MDXMemberDef> memberToMemberDef, MDXExpression constraint, IEnumerable<Referent> freeReferents)
    {
      m_cubeName = cubeName;
      m_levelConstraint = levelConstraint;
      m_constraint = constraint;
      m_freeReferents.AddRange(freeReferents);
      // Every supplied key is passed to the optimizer, and only its output is stored.
      MDXOptimizer optimizer = new MDXOptimizer(memberToMemberDef, memberToMemberDef.Keys, false);
      m_memberToMemberDef.AddRange(optimizer.Optimize());
    }

    public string CubeName
    {
      get { return m_cubeName; }
    }

    public MDXLevelConstraint LevelConstraint
    {
      get { return m_levelConstraint; }
    }

    public IDictionary<MDXMemberExpression, MDXMemberDef> MemberToMemberDef
    {
      get { return m_memberToMemberDef; }
    }

    public MDXExpression Constraint
    {
      get { return m_constraint; }
    }

    public IEnumerable<Referent> FreeReferents
    {
      get { return m_freeReferents; }
    }

    /// <summary>
    /// Each column pair maps a database column name to the term whose measure fills it. Grouping
    /// terms decide the row levels, and termsToSuppress feed the empty-group filter that applies
    /// only when supressEmpty is set.
    /// </summary>
    public MDXStatement MDXStatement(IEnumerable<ReferentFunctionTerm> grouping, IEnumerable<Pair<string, ReferentFunctionTerm>> columns, bool areSimplificationsAllowed, bool supressEmpty, IEnumerable<ReferentFunctionTerm> termsToSuppress, bool collapseLevels)
    {
      Dictionary<MDXMemberExpression, MDXMemberDef> memberToMemberDef = new Dictionary<MDXMemberExpression, MDXMemberDef>();
      memberToMemberDef.AddRange(m_memberToMemberDef);
      List<MDXMemberExpression> measures = new List<MDXMemberExpression>();
      foreach(Pair<string, ReferentFunctionTerm> columnPair in columns)
      {
        string dbColumnName = columnPair.First;
        MDXMemberExpression measure = ReferentFunctionTermToMeasure(columnPair.Second);
        // Columns whose internal measure has no definition are dropped silently instead of
        // failing.
        if (!m_memberToMemberDef.ContainsKey(measure))
        {
          continue;
        }
        // When simplifications are allowed, columns whose definition does not read as a numeric
        // measure, such as a name or attribute, are left out.
        if (!ShowToHumansAsMeasure(measure) && areSimplificationsAllowed)
        {
          continue;
        }
        MDXMemberExpression niceMeasure = DbColumnNameToMeasure(dbColumnName);
        MDXMemberDef memberDef = memberToMemberDef[measure];
        if (!niceMeasure.Equals(measure))
        {
          // The alias points at the internal measure and keeps its cell formatter, so the
          // statement can show the column under its database name.
          memberToMemberDef[niceMeasure] = new MDXMemberDef(measure, memberDef.CellFormatter);
        }
        // A repeated column name still rewrites its alias above, but it is added to the measure
        // list only once.
        if (measures.Contains(niceMeasure))
        {
          continue;
        }
        measures.Add(niceMeasure);
      }
      // Starts from false so that OR-ing adds one pair of conditions per suppressed term; with no
      // terms it stays false and the overall constraint is left unchanged.
      MDXExpression groupSizeConstraint = new MDXConstant(false);
      foreach(ReferentFunctionTerm term in termsToSuppress)
      {
        MDXMemberExpression measure = ReferentFunctionTermToMeasure(term);
        groupSizeConstraint = MDXExpressionBuilder.CreateOr(groupSizeConstraint,
                                                            new MDXFunctionTerm(MDXFunctionEnum.DifferenceNotZero,
                                                                                new MDXConstant(0),
                                                                                new MDXFunctionTerm(MDXFunctionEnum.CurrentMemberSum, measure)));
        groupSizeConstraint = MDXExpressionBuilder.CreateOr(groupSizeConstraint,
                                                            new MDXFunctionTerm(MDXFunctionEnum.DifferenceNumberNot0To1, new MDXConstant(0), new MDXFunctionTerm(MDXFunctionEnum.CurrentMemberSum, measure)));
      }
      IEnumerable<MDXLevelDesc> levels = IdLevels;

      List<MDXLevelDesc> desiredLevels = new List<MDXLevelDesc>();
      // Walking the grouping backwards while inserting at the front leaves the first grouping
      // term's levels in front. Within one referent the levels come out reversed, so [a, b]
      // becomes [b, a].
      foreach(ReferentFunctionTerm result in grouping.Reverse())
      {
        Referent referent = result.Referent;
        if (!m_freeReferents.Contains(referent))
        {
          throw new ArgumentException("Referent '" + referent + "' is not free in the result formula.");
        }
        IEnumerable<MDXLevelDesc> mdxLevelDescsOriginal = m_levelConstraint.OriginalLevels(referent);
        PrependPropertLevels(desiredLevels, mdxLevelDescsOriginal);
      }
      // The id levels are inserted last, so they lead the list; levels already present keep their
      // place.
      PrependPropertLevels(desiredLevels, levels);
      IList<MDXLevelDesc> reportLevelDescs; 
      if (collapseLevels)
      {
        reportLevelDescs = CollapseIndependentLevels(desiredLevels, m_constraint, memberToMemberDef);
      }
      else
      {
        reportLevelDescs = desiredLevels;
      }
      // Done after collapsing, because collapsing can map several levels onto the same ancestor.
      reportLevelDescs = RemoveDuplicateLevels(reportLevelDescs);
      MDXExpression constraint = m_constraint;
      // This check depends on MDXConstant comparing by value, which tells whether any suppression
      // term was added.
      if (supressEmpty && !groupSizeConstraint.Equals(new MDXConstant(false)))
      {
        constraint = MDXExpressionBuilder.CreateAnd(constraint, groupSizeConstraint);
      }
      MDXStatement statement = new MDXStatement(m_cubeName, reportLevelDescs, measures, memberToMemberDef, constraint, areSimplificationsAllowed);
      return statement;
    }

    /// <summary>
    /// Keeps one level per dimension at the position where that dimension first appears. A later
    /// level of the same dimension replaces it when its AncestorsAndThis contains the current pick,
    /// so [Year, Region, Month] becomes [Month, Region] when Month descends from Year.
    /// </summary>
    private List<MDXLevelDesc> RemoveDuplicateLevels(IList<MDXLevelDesc> levels)
    {
      Set<MDXDimensionDesc> writtenDimDescs = new Set<MDXDimensionDesc>();
      List<MDXLevelDesc> result = new List<MDXLevelDesc>();
      for(int i = 0; i < levels.Count; i ++)
      {
        MDXLevelDesc levelDesc = levels[i];
        if (!writtenDimDescs.Contains(levelDesc.DimensionDesc))
        {
          // levelDesc moves with each replacement, so later candidates are compared against the
          // deepest level found so far.
          for(int j = i + 1; j < levels.Count; j ++)
          {
            MDXLevelDesc otherLevelDesc = levels[j];
            if (otherLevelDesc.DimensionDesc.Equals(levelDesc.DimensionDesc) && otherLevelDesc.AncestorsAndThis.Contains(levelDesc))
            {
              levelDesc = otherLevelDesc;
            }
          }
          result.Add(levelDesc);
          writtenDimDescs.Add(levelDesc.DimensionDesc);
        }
      }
      return result;
    }

    /// <summary>
    /// Only MDXLevelProperDesc entries are kept, and each is inserted at index 0, so the added
    /// levels end up in reverse order.
    /// </summary>
    private static void PrependPropertLevels(List<MDXLevelDesc> levels, IEnumerable<MDXLevelDesc> levelsToAdd)
    {
      foreach(MDXLevelDesc mdxLevelDesc in levelsToAdd)
      {
        MDXLevelProperDesc mdxLevelRawDesc = mdxLevelDesc as MDXLevelProperDesc;
        if (mdxLevelRawDesc != null && !levels.Contains(mdxLevelRawDesc))
        {
          levels.Insert(0, mdxLevelRawDesc);
        }
      }
    }

    /// <summary>
    /// Leading levels are kept unchanged while each one is among those the optimizer sees as
    /// restricted to a small number of members. From the first level outside that set onward, every
    /// following level is raised to a parent as long as the optimizer says the constraint can be
    /// evaluated there.
    /// </summary>
    private static IList<MDXLevelDesc> CollapseIndependentLevels(List<MDXLevelDesc> levels, MDXExpression constraint, Dictionary<MDXMemberExpression, MDXMemberDef> memberToMemberDef)
    {
      MDXOptimizer optimizer = new MDXOptimizer(memberToMemberDef, memberToMemberDef.Keys, false);
      List<MDXLevelDesc> result = new List<MDXLevelDesc>();
      IEnumerable<MDXLevelDesc> levelsToConstrain = optimizer.LevelsConstrainedToSmallNumber(constraint);
      bool firstIteration = true;
      foreach(MDXLevelDesc levelDesc in levels)
      {
        if (!firstIteration)
        {
          MDXLevelDesc lowestEquivalentLevelDesc = levelDesc;
          while(optimizer.CanEvaluateAtAncestorOfCurrentMember(constraint, lowestEquivalentLevelDesc))
          {
            lowestEquivalentLevelDesc = lowestEquivalentLevelDesc.Parent;
          }
          result.Add(lowestEquivalentLevelDesc);
        }
        else
        {
          result.Add(levelDesc);
        }
        // Cleared after the first level not in levelsToConstrain; that level is still added as is,
        // and only the levels after it are raised.
        firstIteration = firstIteration && levelsToConstrain.Contains(levelDesc);
      }
      return result;
    }

    /// <summary>
    /// The optimizer is built with its flag set to true here, unlike the other two uses, and the
    /// expression is unwrapped before being classified.
    /// </summary>
    private bool ShowToHumansAsMeasure(MDXExpression expr)
    {
      MDXOptimizer optimizer = new MDXOptimizer(m_memberToMemberDef, m_memberToMemberDef.Keys, true);
      expr = optimizer.UnWrapToFirstUnexpandableExpression(expr);
      MDXFunctionTerm functionTerm = expr as MDXFunctionTerm;
      if (functionTerm != null)
      {
        switch(functionTerm.MDXFunction)
        {
            // CurrentSet is rejected outright instead of being classified.
            case MDXFunctionEnum.CurrentSet:
                throw new ApplicationException("Programming Error: Did not expect CurrentSet() function at this point");
            case MDXFunctionEnum.And:
            case MDXFunctionEnum.Or:
            case MDXFunctionEnum.LessThanOrEqualTo:
            case MDXFunctionEnum.MoreThan:
            case MDXFunctionEnum.LessThan:
            case MDXFunctionEnum.MoreThanOrEqualTo:
            case MDXFunctionEnum.Equal:
            case MDXFunctionEnum.NotEqual:
            case MDXFunctionEnum.Xor:
            case MDXFunctionEnum.IIf:
            case MDXFunctionEnum.CurrentMemberSum:
            case MDXFunctionEnum.CurrentMemberCount:
            case MDXFunctionEnum.CurrentMemberMax:
            case MDXFunctionEnum.CurrentMemberMin:
            case MDXFunctionEnum.CurrentMemberAvg:
            case MDXFunctionEnum.Ratio:
            case MDXFunctionEnum.GroupSize:
            case MDXFunctionEnum.Divide:
            case MDXFunctionEnum.Negate:
            case MDXFunctionEnum.Plus:
            case MDXFunctionEnum.Minus:
            case MDXFunctionEnum.Multiply:
            case MDXFunctionEnum.Truncate:
            case MDXFunctionEnum.CountAvailableRows:
            case MDXFunctionEnum.DifferenceNotZero:
            case MDXFunctionEnum.DifferenceNotEmpty:
            case MDXFunctionEnum.DifferenceOneAllowZero:
            case MDXFunctionEnum.DifferenceNumberNot0To1:
            case MDXFunctionEnum.LowerBound:
            case MDXFunctionEnum.UpperBound:
            case MDXFunctionEnum.Midpoint:
            case MDXFunctionEnum.Sum:
            case MDXFunctionEnum.Count:
            case MDXFunctionEnum.Max:
            case MDXFunctionEnum.Min:
            case MDXFunctionEnum.Avg:
            case MDXFunctionEnum.Abs:
            case MDXFunctionEnum.Log:
            case MDXFunctionEnum.Sqrt:
            case MDXFunctionEnum.Power:
            case MDXFunctionEnum.Value:
              return true;
            case MDXFunctionEnum.Not:
            case MDXFunctionEnum.Attribute:
            case MDXFunctionEnum.Parent:
            case MDXFunctionEnum.ExecutingQuery:
            case MDXFunctionEnum.Top:
            case MDXFunctionEnum.TopSort:
              return false;
            case MDXFunctionEnum.CurrentMemberName:
            case MDXFunctionEnum.Children:
            case MDXFunctionEnum.Aggregate:
            case MDXFunctionEnum.Descendants:
            case MDXFunctionEnum.Name:
            case MDXFunctionEnum.UniqueName:
            case MDXFunctionEnum.Properties:
            case MDXFunctionEnum.CastToChar:
            case MDXFunctionEnum.Members:
            case MDXFunctionEnum.Ancestor:
            case MDXFunctionEnum.Siblings:
            case MDXFunctionEnum.CrossJoin:
              return false;
        }
        // Operators not listed above raise an error instead of defaulting, so each new operator
        // needs a case here.
        throw new ApplicationException("Don't know whether MDX operator '" + functionTerm.MDXFunction + "' indicates a measure.");
      }
      // Constants are never shown as measures, while member expressions and any other expression
      // kinds are.
      MDXConstant constant = expr as MDXConstant;
      if (constant != null)
      {
        return false;
      }
      MDXMemberExpression memberExpression = expr as MDXMemberExpression;
      if (memberExpression != null)
      {
        return true;
      }
      return true;
    }

    /// <summary>
    /// Builds the same referent/MDX/function name as ReferentFunctionTermToDbColumnName and quotes
    /// it as a member of [Measures], so lookups in the member definitions match the generated
    /// names.
    /// </summary>
    public static MDXMemberExpression ReferentFunctionTermToMeasure(ReferentFunctionTerm referentFunctionTerm)
    {
      return new MDXMemberExpression("[Measures]." + MDXExpression.Quote(ReferentFunctionTermToDbColumnName(referentFunctionTerm)));
    }

    private static MDXMemberExpression DbColumnNameToMeasure(string niceName)
    {
      return new MDXMemberExpression("[Measures]." + MDXExpression.Quote(niceName));
    }

    private static string ReferentFunctionTermToDbColumnName(ReferentFunctionTerm referentFunctionTerm)
    {
      return ReferentAndLogicalColumnNameToDbColumnName(referentFunctionTerm.Referent, referentFunctionTerm.ReferentFunctionName);
    }

    private static string ReferentAndLogicalColumnNameToDbColumnName(Referent referent, string columnName)
    {
      return referent + MeasureSeparator + columnName;
    }

    /// <summary>
    /// Gathers the level of every dimension of every free referent, in referent order, keeping only
    /// the first occurrence of each level.
    /// </summary>
    private IEnumerable<MDXLevelDesc> IdLevels
    {
      get
      {
        List<MDXLevelDesc> levels = new List<MDXLevelDesc>();
        foreach(Referent referent in m_freeReferents)
        {
          foreach(int dim in m_levelConstraint.ReferentToDims[referent])
          {
            levels.AddIfNotPresent(m_levelConstraint.Levels[dim]);
          }
        }
        return levels;
      }
    }
  }
}

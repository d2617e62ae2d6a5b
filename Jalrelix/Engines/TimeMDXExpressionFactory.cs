using System;
using System.Collections.Generic;
using System.Text;
using Jalrelix.MDXAlgebra;

namespace Jalrelix.Engines
{
  /// <summary>
  /// Supplies the constraint of a relative time entity such as "last month": the current member
  /// of the id level has to be the member of that level for now shifted by the time spec. The
  /// expression is built again on every read, so it follows the clock.
  /// </summary>
  public class TimeMDXExpressionFactory : IMDXExpressionFactory
  {
    #region Fields

    private TimeSpec m_timeSpec;
    private MDXLevelProperDesc m_idLevel;
    private ITimeConvertor m_timeConvertor;

    #endregion Fields

    #region Constructors

    public TimeMDXExpressionFactory(TimeSpec timeSpec, MDXLevelProperDesc idLevel, ITimeConvertor timeConvertor)
    {
      m_timeSpec = timeSpec;
      m_idLevel = idLevel;
      m_timeConvertor = timeConvertor;
    }

    #endregion Constructors

    #region IMDXExpressionFactory Members

    public MDXExpression Expression
    {
      get
      {
        if (!m_timeSpec.TimeIntervalType.Equals(TimeIntervalTypeEnum.During))
        {
          throw new ApplicationException("Time interval type '" + m_timeSpec.TimeIntervalType + "' is not supported for MDX time constraints.");
        }
        DateTime moment = m_timeConvertor.Shift(DateTime.Now, m_timeSpec.TimeLevelIndex, m_timeSpec.Shift);
        MDXMemberExpression member = Member(m_timeConvertor.DateTimeToLevelValues(moment));
        MDXExpression currentMember = new MDXFunctionTerm(MDXFunctionEnum.CurrentMember, new MDXLevelExpression(m_idLevel));
        return new MDXFunctionTerm(MDXFunctionEnum.Is, currentMember, member);
      }
    }

    #endregion IMDXExpressionFactory Members

    #region Helpers

    /// <summary>
    /// The member is written by keys from the top proper level of the id level's hierarchy down to
    /// the id level, one key per level from the level values (coarse to fine), e.g.
    /// [Dim_Time.Date].[Year].&amp;[2024].&amp;[3] for a month.
    /// </summary>
    private MDXMemberExpression Member(IList<int> levelValues)
    {
      List<MDXLevelProperDesc> levels = new List<MDXLevelProperDesc>();
      foreach (MDXLevelDesc level in m_idLevel.AncestorsAndThis)
      {
        MDXLevelProperDesc properLevel = level as MDXLevelProperDesc;
        if (properLevel != null)
        {
          levels.Add(properLevel);
        }
      }
      StringBuilder result = new StringBuilder(levels[0].ToString());
      for (int i = 0; i < levels.Count; i++)
      {
        result.Append(".&[");
        result.Append(levelValues[i]);
        result.Append("]");
      }
      return new MDXMemberExpression(result.ToString());
    }

    #endregion Helpers
  }
}

using System;

namespace Jalrelix.Engines
{
  /// <summary>
  /// One relative time period, such as "last month" or "today": the base time level it is
  /// counted in, its relation to now, and the phrase that names it.
  /// </summary>
  public class TimeSpec
  {
    #region Fields

    private int m_timeLevelIndex;
    private RelationshipToNowEnum m_relationshipToNow;
    private TimeIntervalTypeEnum m_timeIntervalType;
    private string m_phrase;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// The index is the position of the base time level (and of its base mapping) in the lists
    /// given to <see cref="TimeSetupHelper"/>.
    /// </summary>
    public TimeSpec(int index, RelationshipToNowEnum relationshipToNow, TimeIntervalTypeEnum timeIntervalType, string phrase)
    {
      m_timeLevelIndex = index;
      m_relationshipToNow = relationshipToNow;
      m_timeIntervalType = timeIntervalType;
      m_phrase = phrase;
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Position of the base time level this period is counted in.
    /// </summary>
    public int TimeLevelIndex
    {
      get { return m_timeLevelIndex; }
    }

    public RelationshipToNowEnum RelationshipToNow
    {
      get { return m_relationshipToNow; }
    }

    public TimeIntervalTypeEnum TimeIntervalType
    {
      get { return m_timeIntervalType; }
    }

    /// <summary>
    /// The phrase is the noun of the time entity made for this period.
    /// </summary>
    public string Noun
    {
      get { return m_phrase; }
    }

    /// <summary>
    /// Number of periods of the time level between now and the period meant: This is 0, Last is
    /// -1, OneBeforeLast is -2, Next is 1 and OneAfterNext is 2.
    /// </summary>
    public int Shift
    {
      get
      {
        switch (m_relationshipToNow)
        {
          case RelationshipToNowEnum.Last:
            return -1;
          case RelationshipToNowEnum.OneBeforeLast:
            return -2;
          case RelationshipToNowEnum.Next:
            return 1;
          case RelationshipToNowEnum.OneAfterNext:
            return 2;
          default:
            return 0;
        }
      }
    }

    #endregion Properties

    public override string ToString()
    {
      return m_phrase;
    }
  }
}

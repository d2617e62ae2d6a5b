using System;
using System.Collections.Generic;

namespace Jalrelix.Engines
{
  /// <summary>
  /// Converts moments to time level values for a calendar whose year starts on the first day of a
  /// given month. The levels are listed coarse to fine, as the base time entities are.
  /// </summary>
  public class FiscalYearTimeConvertor : ITimeConvertor
  {
    #region Fields

    private TimeLevelEnum[] m_levels;
    private int m_firstMonthOfFiscalYear;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// The first month is 1 for January; with 1 the fiscal year is the calendar year.
    /// </summary>
    public FiscalYearTimeConvertor(TimeLevelEnum[] levels, int firstMonthOfFiscalYear)
    {
      m_levels = levels;
      m_firstMonthOfFiscalYear = firstMonthOfFiscalYear;
    }

    #endregion Constructors

    #region ITimeConvertor Members

    /// <summary>
    /// A year is given as the number of the fiscal year, named by the calendar year it ends in.
    /// Every finer level is given as its 1-based position inside the period of the level before
    /// it in the list (inside the fiscal year for the first one): with Year, Month, Day the month
    /// is the fiscal month and the day is the day of the month.
    /// </summary>
    public IList<int> DateTimeToLevelValues(DateTime dateTime)
    {
      List<int> ret = new List<int>();
      DateTime enclosingStart = FiscalYearStart(dateTime);
      foreach (TimeLevelEnum level in m_levels)
      {
        if (level == TimeLevelEnum.Year)
        {
          ret.Add(FiscalYear(dateTime));
          enclosingStart = FiscalYearStart(dateTime);
          continue;
        }
        int position = PeriodsBetween(level, enclosingStart, dateTime);
        ret.Add(position + 1);
        enclosingStart = PeriodStart(level, enclosingStart, position);
      }
      return ret;
    }

    /// <summary>
    /// Moves the moment by the given number of periods of the level at the given index.
    /// </summary>
    public DateTime Shift(DateTime dateTime, int timeLevelIndex, int shift)
    {
      switch (m_levels[timeLevelIndex])
      {
        case TimeLevelEnum.Year:
          return dateTime.AddYears(shift);
        case TimeLevelEnum.Quarter:
          return dateTime.AddMonths(3 * shift);
        case TimeLevelEnum.Month:
          return dateTime.AddMonths(shift);
        case TimeLevelEnum.Week:
          return dateTime.AddDays(7 * shift);
        default:
          return dateTime.AddDays(shift);
      }
    }

    #endregion ITimeConvertor Members

    #region Helpers

    private DateTime FiscalYearStart(DateTime dateTime)
    {
      int year = dateTime.Month >= m_firstMonthOfFiscalYear ? dateTime.Year : dateTime.Year - 1;
      return new DateTime(year, m_firstMonthOfFiscalYear, 1);
    }

    private int FiscalYear(DateTime dateTime)
    {
      DateTime start = FiscalYearStart(dateTime);
      return m_firstMonthOfFiscalYear == 1 ? start.Year : start.Year + 1;
    }

    /// <summary>
    /// Number of whole periods of the level from the start of the enclosing period to the moment.
    /// Weeks are counted in 7 day steps from the enclosing start.
    /// </summary>
    private static int PeriodsBetween(TimeLevelEnum level, DateTime enclosingStart, DateTime dateTime)
    {
      int months = (dateTime.Year * 12 + dateTime.Month) - (enclosingStart.Year * 12 + enclosingStart.Month);
      int days = (dateTime.Date - enclosingStart.Date).Days;
      switch (level)
      {
        case TimeLevelEnum.Quarter:
          return months / 3;
        case TimeLevelEnum.Month:
          return months;
        case TimeLevelEnum.Week:
          return days / 7;
        default:
          return days;
      }
    }

    private static DateTime PeriodStart(TimeLevelEnum level, DateTime enclosingStart, int position)
    {
      switch (level)
      {
        case TimeLevelEnum.Quarter:
          return enclosingStart.AddMonths(3 * position);
        case TimeLevelEnum.Month:
          return new DateTime(enclosingStart.Year, enclosingStart.Month, 1).AddMonths(position);
        case TimeLevelEnum.Week:
          return enclosingStart.AddDays(7 * position);
        default:
          return enclosingStart.Date.AddDays(position);
      }
    }

    #endregion Helpers
  }
}

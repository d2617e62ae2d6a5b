/*
 * Converts a date to per-level values and shifts a date at a given time level.
 */
using System;
using System.Collections.Generic;

namespace Jalrelix.Engines
{
  public interface ITimeConvertor
  {
    IList<int> DateTimeToLevelValues(DateTime dateTime);
    DateTime Shift(DateTime dateTime, int timeLevelIndex, int shift);
  }
}

/*
 * ToDayEnd gives the next midnight minus one tick, 23:59:59.9999999 on the same day.
 */
using System;

namespace VELTADEX.UTL.Helper
{
  public static class SharedExtensions
  {
    public static DateTime ToDayEnd(this DateTime date)
    {
      return date.Date.AddDays(1).AddTicks(-1);
    }
  }
}

/*
 * Converts a DateTime to a TimeSpan that holds only the time elapsed since midnight.
 */
using System;
using Grasshopper2.Types.Conversion;

namespace Grasshopper2.Types.ConversionMethods
{
  public class TimeSpanConversions : Conversion.ConversionRepository
  {
    [Merit(Merit.Plausible)]
    [Explanation("Takes the time of day of a date, discarding the date itself.")]
    public static void Convert(DateTime from, out TimeSpan to)
    {
      // A value at 14:30 on any day gives a TimeSpan of 14 hours 30 minutes.
      to = from.TimeOfDay;
    }
  }
}

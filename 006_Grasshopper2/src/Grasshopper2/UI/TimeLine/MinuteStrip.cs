/*
 * Builds one labelled cell per clock minute, with the current moment at the horizontal middle of
 * Bounds and Spacing pixels per minute. Items come out as the current minute, then earlier minutes
 * back to just past the left edge, then later minutes up to just past the right edge. Each
 * direction stops after 100 steps or once a cell starts more than Spacing beyond the edge.
 */
using System;
using System.Collections.Generic;

namespace Grasshopper2.UI.TimeLine
{
  public class MinuteStrip : TemporalStrip
  {
    public MinuteStrip()
      : base(TemporalGranularity.Minute, null)
    { }

    protected override IEnumerable<string> CompetingLabels
    {
      get
      {
        yield return "24m";
      }
    }

    internal override TimeSpan TimePerPixel
    {
      get { return new TimeSpan(TimeSpan.TicksPerMinute / Spacing); }
    }

    internal override IEnumerable<StripItem> GetVisibleItems(DateTime now)
    {

      double ppt = 1.0 / TimePerPixel.Ticks;
      for (int m = 0; m < 100; m++)
      {
        var item = GetMinuteItem(-m, now, ppt);
        if (item.X0 < Bounds.Left - Spacing)
          break;
        yield return item;
      }
      for (int m = 1; m < 100; m++)
      {
        var item = GetMinuteItem(m, now, ppt);
        if (item.X0 > Bounds.Right + Spacing)
          break;
        yield return item;
      }

    }

    private StripItem GetMinuteItem(int offset, DateTime now, double ppt)
    {

      // Truncates to the start of the current minute, so cells align to clock minutes whatever the
      // seconds of now are.
      var date = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
      date += TimeSpan.FromMinutes(offset);
      var dateNext = date + TimeSpan.FromMinutes(1.0);

      double x0 = Bounds.MiddleX + (date - now).Ticks * ppt;
      // At 10:05:15 with Spacing 40, minute 05 spans the middle minus 10 to the middle plus 30.
      double x1 = Bounds.MiddleX + (dateNext - now).Ticks * ppt;

      return new StripItem((float)x0, (float)x1,
        date.ToString("mm") + "m");
    }

  }
}

/*
 * Builds one labelled cell per clock hour, with the current moment at the horizontal middle of
 * Bounds and Spacing pixels per hour. GetVisibleItems first yields the current hour and then
 * earlier hours until one starts more than Spacing past the left edge. It then yields later hours
 * until one starts more than Spacing past the right edge, with each direction capped at 100 steps.
 */
using System;
using System.Collections.Generic;

namespace Grasshopper2.UI.TimeLine
{
  public class HourStrip : TemporalStrip
  {
    public HourStrip()
      : base(TemporalGranularity.Hour, null)
    { }

    protected override IEnumerable<string> CompetingLabels
    {
      get
      {
        yield return "24:33";
      }
    }

    internal override TimeSpan TimePerPixel
    {
      // Spacing 60 gives one minute per pixel, because the integer division truncates the ticks
      // per pixel.
      get { return new TimeSpan(TimeSpan.TicksPerHour / Spacing); }
    }

    internal override IEnumerable<StripItem> GetVisibleItems(DateTime now)
    {

      double ppt = 1.0 / TimePerPixel.Ticks;
      for (int h = 0; h < 100; h++)
      {
        var item = GetHourItem(-h, now, ppt);
        if (item.X0 < Bounds.Left - Spacing)
          break;
        yield return item;
      }
      for (int h = 1; h < 100; h++)
      {
        var item = GetHourItem(h, now, ppt);
        if (item.X0 > Bounds.Right + Spacing)
          break;
        yield return item;
      }

    }

    private StripItem GetHourItem(int offset, DateTime now, double ppt)
    {

      var date = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
      date += TimeSpan.FromHours(offset);
      var dateNext = date + TimeSpan.FromHours(1.0);

      // The position is the signed tick distance from now times pixels per tick. At 14:30 with
      // Spacing 60, the 14:00 cell spans the middle minus 30 to the middle plus 30.
      double x0 = Bounds.MiddleX + (date - now).Ticks * ppt;
      double x1 = Bounds.MiddleX + (dateNext - now).Ticks * ppt;

      return new StripItem((float)x0, (float)x1,
        date.ToString("HH") + ":00");
    }

  }
}

/*
 * Builds one labelled cell per second around the horizontal middle of Bounds, with Spacing pixels
 * per second. Unlike the hour and minute strips, it first snaps now to the half-second mark, so
 * the current second's cell is centred rather than sliding with the sub-second time. Cells are
 * yielded outward from the current one, first leftward and then rightward, until they pass an edge
 * by more than Spacing or 100 steps are taken.
 */
using System;
using System.Collections.Generic;

namespace Grasshopper2.UI.TimeLine
{
  public class SecondStrip : TemporalStrip
  {
    public SecondStrip()
      : base(TemporalGranularity.Second, null)
    { }

    protected override IEnumerable<string> CompetingLabels
    {
      get
      {
        yield return "33s";
      }
    }

    internal override TimeSpan TimePerPixel
    {
      get { return new TimeSpan(TimeSpan.TicksPerSecond / Spacing); }
    }

    internal override IEnumerable<StripItem> GetVisibleItems(DateTime now)
    {

      double ppt = 1.0 / TimePerPixel.Ticks;
      // We need this mid-value to make sure seconds are centered on the clock 'tick'.
      now = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, 500, now.Kind);
      for (int s = 0; s < 100; s++)
      {
        var item = GetSecondItem(-s, now, ppt);
        if (item.X0 < Bounds.Left - Spacing)
          break;
        yield return item;
      }
      for (int s = 1; s < 100; s++)
      {
        var item = GetSecondItem(s, now, ppt);
        if (item.X0 > Bounds.Right + Spacing)
          break;
        yield return item;
      }

    }

    private StripItem GetSecondItem(int second, DateTime now, double ppt)
    {

      // Half a second before the snapped now is the true start of a second. With Spacing 40, the
      // current second spans the middle minus 20 to the middle plus 20, and the label reads its
      // own second.
      var date = now - TimeSpan.FromMilliseconds(500.0);
      date += TimeSpan.FromSeconds(second);
      var dateNext = date + TimeSpan.FromSeconds(1.0);

      double x0 = Bounds.MiddleX + (date - now).Ticks * ppt;
      double x1 = Bounds.MiddleX + (dateNext - now).Ticks * ppt;

      return new StripItem((float)x0, (float)x1,
        date.ToString("ss") + "s");
    }

  }
}

/*
 * Builds the year labels for a timeline strip, with the moment being shown at its horizontal
 * middle. One year of 365.25 days fills Spacing pixels. MakeLabel takes an absolute year rather
 * than an offset.
 */
using System;
using System.Collections.Generic;

using Eto.Drawing;

namespace Grasshopper2.UI.TimeLine;

public class YearStrip : TemporalStrip {
  public YearStrip()
  : base(TemporalGranularity.Year) {
  }

  protected override IEnumerable<string> CompetingLabels {
    get {
      yield return "2458";
    }
  }

  internal override TimeSpan TimePerPixel {
    get {
      int labelWidth = Spacing;
      // 315576000000000 ticks is 365.25 days.
      return new(315576000000000L / labelWidth);
    }
  }

  internal override IEnumerable<StripItem> GetVisibleItems(DateTime now) {
    double ppt = 1.0 / TimePerPixel.Ticks;
    for (int i = 0; i < 100; i++) {
      var cand = MakeLabel(now.Year - i);
      if (cand.X0 < Bounds.Left - Spacing) {
        break;
      }

      yield return cand;
    }

    for (int i = 1; i < 100; i++) {
      var cand = MakeLabel(now.Year + i);
      if (cand.X0 > Bounds.Right + Spacing) {
        break;
      }

      yield return cand;
    }

    StripItem MakeLabel(int year) {
      // The upper bound keeps year + 1 within DateTime's range. Out-of-range years return an item
      // at negative infinity, which ends the backward walk.
      if (year is < 1 or > 9998) {
        return new(float.NegativeInfinity, float.NegativeInfinity, null);
      }

      var t0 = new DateTime(year, 1, 1);
      var t1 = new DateTime(year + 1, 1, 1);
      double x0 = Bounds.MiddleX + ((t0 - now).Ticks * ppt);
      double x1 = Bounds.MiddleX + ((t1 - now).Ticks * ppt);

      var label = t0.ToString("yyyy");
      return new((float)x0, (float)x1, label);
    }
  }
}

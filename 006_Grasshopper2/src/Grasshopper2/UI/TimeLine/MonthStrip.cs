/*
 * Builds the month labels for a timeline strip, with the moment being shown at the strip's
 * horizontal middle. A 30-day month fills Spacing pixels, as sized from the measured month names.
 * GetVisibleItems walks out from the current month to both edges, and each month spans from its
 * first day to the next month's first day.
 */
using System;
using System.Collections.Generic;

using Eto.Drawing;

namespace Grasshopper2.UI.TimeLine;

public class MonthStrip : TemporalStrip {
  private string[] _names;
  private readonly string[] _defaultNames = new string[] {
    "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec"
  };

  public MonthStrip()
  : base(TemporalGranularity.Month) {
  }

  public string[] MonthNames {
    get => _names ?? _defaultNames;
    set {
      if (value is not null && value.Length != 12) {
        throw new IndexOutOfRangeException("Month names come in twelves.");
      }

      _names = value;
      UpdateSpacing();
    }
  }

  protected override IEnumerable<string> CompetingLabels => MonthNames;

  internal override TimeSpan TimePerPixel {
    get {
      int labelWidth = Spacing;
      // 25920000000000 ticks is 30 days, so months of 31 days come out slightly wider than
      // Spacing.
      return new(25920000000000L / labelWidth);
    }
  }

  internal override IEnumerable<StripItem> GetVisibleItems(DateTime now) {
    double ppt = 1.0 / TimePerPixel.Ticks;
    for (int i = 0; i < 100; i++) {
      var cand = MakeLabel(-i);
      if (cand.X0 < Bounds.Left - Spacing) {
        break;
      }

      yield return cand;
    }

    for (int i = 1; i < 100; i++) {
      var cand = MakeLabel(i);
      if (cand.X0 > Bounds.Right + Spacing) {
        break;
      }

      yield return cand;
    }

    StripItem MakeLabel(int offset) {
      int year = now.Year;
      // The offset may push the month outside 1..12, and the loops wrap it into range by shifting
      // years. For example, March 2024 with offset -5 gives -2, which becomes October 2023.
      int month = now.Month + offset;
      while (month < 1) {
        month += 12;
        year--;
      }

      while (month > 12) {
        month -= 12;
        year++;
      }

      int yearNext = year;
      // December's next month wraps to January of the following year.
      int monthNext = month + 1;
      while (monthNext > 12) {
        monthNext -= 12;
        yearNext++;
      }

      var t0 = new DateTime(year, month, 1);
      var t1 = new DateTime(yearNext, monthNext, 1);

      double x0 = Bounds.MiddleX + ((t0 - now).Ticks * ppt);
      double x1 = Bounds.MiddleX + ((t1 - now).Ticks * ppt);

      return new((float)x0, (float)x1, MonthNames[month - 1]);
    }
  }
}

/*
 * Builds the day labels for a horizontal timeline strip. The moment being shown sits at the
 * strip's horizontal middle. The base class measures CompetingLabels to set Spacing, which is the
 * pixel width of one day, and TimePerPixel turns that width into ticks. GetVisibleItems uses it to
 * place each calendar day between its two midnights. Assigning DayNames re-measures Spacing so the
 * strip can fit the new names.
 */
using System;
using System.Collections.Generic;

using Eto.Drawing;

namespace Grasshopper2.UI.TimeLine;

public class DayStrip : TemporalStrip {
  private string[] _names;
  private readonly string[] _defaultNames = new string[] {
    "Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Sun"
  };

  public DayStrip()
  : base(TemporalGranularity.Day) {
  }

  public string[] DayAbbreviations { get; set; }

  public string[] DayNames {
    get => _names ?? _defaultNames;
    set {
      if (value is not null && value.Length != 7) {
        throw new IndexOutOfRangeException("Day names come in sevens.");
      }

      _names = value;
      UpdateSpacing();
    }
  }

  /// <summary>
  /// Each name gets a space and two digits added, so the measured width covers the widest label
  /// such as "Wed 28".
  /// </summary>
  protected override IEnumerable<string> CompetingLabels {
    get {
      foreach (var name in DayNames) {
        yield return name + " 33";
      }
    }
  }

  /// <summary>
  /// 864000000000 ticks is one day, so one day fills Spacing pixels. With Spacing 80 each pixel is
  /// 10,800,000,000 ticks, which is 18 minutes.
  /// </summary>
  internal override TimeSpan TimePerPixel {
    get {
      int labelWidth = Spacing;
      return new(864000000000L / labelWidth);
    }
  }

  /// <summary>
  /// The walk goes back from today and stops once a day starts left of Bounds.Left minus Spacing.
  /// It then goes forward from tomorrow until a day starts past the right edge, and each walk is
  /// capped at 100 days.
  /// </summary>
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
      var t0 = new DateTime(now.Year, now.Month, now.Day);
      t0 += TimeSpan.FromDays(offset);
      var t1 = t0 + TimeSpan.FromDays(1);
      double x0 = Bounds.MiddleX + ((t0 - now).Ticks * ppt);
      double x1 = Bounds.MiddleX + ((t1 - now).Ticks * ppt);

      int day = 0;
      // DayOfWeek counts from Sunday, while the names array starts with Monday.
      switch (t0.DayOfWeek) {
        case DayOfWeek.Monday:
          day = 0;
          break;

        case DayOfWeek.Tuesday:
          day = 1;
          break;

        case DayOfWeek.Wednesday:
          day = 2;
          break;

        case DayOfWeek.Thursday:
          day = 3;
          break;

        case DayOfWeek.Friday:
          day = 4;
          break;

        case DayOfWeek.Saturday:
          day = 5;
          break;

        case DayOfWeek.Sunday:
          day = 6;
          break;
      }

      return new StripItem((float)x0, (float)x1, DayNames[day] + " " + t0.Day);
    }
  }
}

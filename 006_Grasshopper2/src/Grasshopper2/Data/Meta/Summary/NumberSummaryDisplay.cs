/*
 * Shows a number summary either as a short sorted list of distinct values or, above 12 values, as
 * a step histogram with the minimum and maximum written beneath it. ToSequence and the constructor
 * test the same count against the same limit, so at most one of the two forms has content.
 * ComputeHeight and Draw reserve space and draw only when the histogram has buckets.
 */
using Eto.Drawing;
using Grasshopper2.Collections;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Numeric;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.Data.Meta.Summary {

  internal sealed class NumberSummaryDisplay : SummaryEntryDisplay {
    public NumberSummaryDisplay(NumberSummaryEntry entry) : base(entry, ToSequence(entry._data)) {
      if (entry._data.Count > 12) {
        this._histogram = Maths.Histogram.Create(entry._data.AllValues);
      }
    }

    static IEnumerable<string> ToSequence(ValenceSet<double> valences) {
      if (valences.Count > 12) {
        yield break;
      }

      var numbers = valences.DistinctValues.ToArray();
      Array.Sort(numbers);
      // Uses the same format modification as the text conversion in NumberSummaryEntry.
      var format = NumberFormat.Honest.Modify(null, null, null, null, null,
                                                  null, 4, null, null, null, null, null, null);
      foreach (var num in numbers) {
        yield return format.Format(num);
      }
    }

    protected override int ComputeHeight(int width) {
      int height = base.ComputeHeight(width);
      if (this._histogram.BucketCount > 0) {
        height += HistogramHeight;
      }
      return height;
    }

    protected override void Draw(Context context, Rectangle frame, Color back, Color text, Color fill) {
      var h = this._histogram;
      if (h.BucketCount == 0) {
        return;
      }
      var lower = h.LowerLimit;
      var upper = h.UpperLimit;
      var range = upper - lower;

      RectangleF target = frame.AdjustSides(-2, 0, -2, -16);
      using (var path = new GraphicsPath()) {
        var nadir = target.BottomLeft;
        var prev = target.BottomLeft;
        for (int i = 0; i < h.BucketCount; i++) {
          // Bucket edges are mapped to 0..1 across the histogram's lower and upper limits.
          var lowerUnit = (float)((h[i].Lower - lower) / range);
          var upperUnit = (float)((h[i].Upper - lower) / range);
          // The fullest bucket gets 0 and so reaches the top. With Highest 10, a bucket of 5 gets
          // 0.5 and sits half way up.
          var heightUnit = 1.0 - h[i].Count / (double)h.Highest;

          var a = target.PointAt(lowerUnit, (float)heightUnit);
          var b = target.PointAt(upperUnit, (float)heightUnit);
          // A vertical riser is added only when the step height changes by more than a quarter
          // pixel, so flat neighbours join into one line.
          if (Math.Abs(prev.Y - a.Y) > 0.25f) {
            path.AddLine(prev, a);
          }
          path.AddLine(a, b);
          if (i == 0) { nadir = a; }
          prev = b;
        }
        // The outline is closed down the right side, along the bottom and back up to the first
        // bucket's top-left corner.
        path.AddLine(prev, target.BottomRight);
        path.AddLine(target.BottomRight, target.BottomLeft);
        path.AddLine(target.BottomLeft, nadir);
        context.Graphics.FillPath(fill, path);
        context.Graphics.DrawPath(text, path);
      }

      // "0.#####" shows up to five decimals and drops trailing zeros.
      var minText = h.Minimum.ToString("0.#####");
      var maxText = h.Maximum.ToString("0.#####");
      var bottomTextFont = StandardFonts.Mono(FontSize.Small);

      context.Graphics.DrawAnchoredText(bottomTextFont, text, minText, TextAnchor.LowerLeft, frame.BottomLeft);
      context.Graphics.DrawAnchoredText(bottomTextFont, text, maxText, TextAnchor.LowerRight, frame.BottomRight);
    }

    readonly Maths.Histogram _histogram;

    const int HistogramHeight = 120;
  }
}

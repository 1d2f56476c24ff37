/*
 * Draws a point summary as a top-down scatter plot. Points are scaled into the unit cube of their
 * bounding box and sampled down. Higher points are drawn larger, more opaque and on top. The
 * constructor does this work, so Draw only maps the stored unit coordinates into the frame.
 */
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using System;
using System.Collections.Generic;

namespace Grasshopper2.Data.Meta.Summary {

  internal sealed class PointSummaryDisplay : SummaryEntryDisplay {

    public PointSummaryDisplay(PointSummaryEntry entry) : base(entry, null) {

      var x0 = entry._bounds.Min.X;
      var y0 = entry._bounds.Min.Y;
      var z0 = entry._bounds.Min.Z - 0.0001;

      // Extents are clamped so flat boxes do not divide by zero.
      var xFactor = 1.0 / Math.Max(entry._bounds.Diagonal.X, 0.0001);
      var yFactor = 1.0 / Math.Max(entry._bounds.Diagonal.Y, 0.0001);
      var zFactor = 1.0 / Math.Max(entry._bounds.Diagonal.Z, 0.0001);

      this._bounds = RectangleF.FromSides((float)entry._bounds.Min.X, (float)entry._bounds.Min.Y, (float)entry._bounds.Max.X, (float)entry._bounds.Max.Y);
      this._z = new float[entry._data.DistinctCount];
      this._xy = new PointF[entry._data.DistinctCount];

      int j = 0;
      var dupes = new HashSet<PointF>();
      var random = new Random(1);
      // Keeps each point with probability 200/n, so about 200 of 1000 points survive, and with 200
      // or fewer every valid point stays. The fixed seed gives the same sample on every build.
      double chanceNoPoint = 200.0 / this._z.Length;
      foreach (var pt in entry._data.DistinctValues) {

        if (!pt.IsValid) {
          continue;
        }

        if (random.NextDouble() > chanceNoPoint) {
          continue;
        }

        // Rounding to four decimals merges points that share an x,y position, and for those only
        // the largest z is kept.
        float x = (float)Math.Round(xFactor * (pt.X - x0), 4);
        float y = (float)Math.Round(yFactor * (pt.Y - y0), 4);
        float z = (float)Math.Round(zFactor * (pt.Z - z0), 4);
        var xy = new PointF(x, y);
        if (dupes.Add(xy)) {
          this._xy[j] = xy;
          this._z[j] = z;
          j++;
        }
        else {
          for (int i = 0; i < j; i++) {
            if (this._xy[i] != xy) {
              continue;
            }
            this._z[i] = Math.Max(this._z[i], z);
            break;
          }
        }
      }
      Array.Resize(ref this._xy, j);
      Array.Resize(ref this._z, j);

      // Sorting by z puts higher points last so they are painted over lower ones.
      Array.Sort(this._z, this._xy);
    }

    protected override int ComputeHeight(int width) => base.ComputeHeight(width) + TopMargin;

    protected override void Draw(Context context, Rectangle frame, Color back, Color text, Color fill) {
      var target = ((RectangleF)frame).ToInnerRectangle(this._bounds.Size);
      for (int i = 0; i < this._z.Length; i++) {
        // Y is flipped so larger y is drawn higher. A z of 0.5 gives alpha 0.75 and radius 1.5.
        var pt = target.PointAt(this._xy[i].X, 1f - this._xy[i].Y);
        context.Graphics.FillCircle(text.WithA(0.5f + 0.5f * this._z[i]), new CircleF(pt, 1f + 1f * this._z[i]));
      }
    }

    readonly float[] _z;
    readonly PointF[] _xy;
    readonly RectangleF _bounds;

    const int TopMargin = 120;
  }
}

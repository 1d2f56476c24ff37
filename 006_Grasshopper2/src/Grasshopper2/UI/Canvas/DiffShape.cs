/*
 * Base class for the overlay markers that the difference canvas searches and draws, each wrapping
 * one non-null difference. Subclasses supply the distance test and the drawing, and can use the
 * rectangle distance helper and the pen sequences for soft shadows and document-coloured outlines.
 */
using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using System.Collections.Generic;
using static System.Math;


namespace Grasshopper2.UI.Canvas {

  /// <summary>
  /// Represents a shape that will be drawn by the DiffCanvas indication a difference for a user.
  /// </summary>
  internal abstract class DiffShape<T> : IDiffShape where T : Difference {
    public T Difference { get; }
    Difference IDiffShape.Difference => Difference;
    public abstract float DistanceTo(DiffCanvas canvas, PointF locus);
    public abstract void Draw(DiffCanvas canvas, Context context);

    protected DiffShape(T diff) {
      T hide_diff = diff ?? throw new System.ArgumentNullException(nameof(diff));
      Difference = hide_diff;
    }

    public virtual void ShowTooltip(DiffCanvas canvas) { }

    /// <summary>
    /// Outside the rectangle the distance is positive infinity; inside, it is the distance to the
    /// point from ClosestPointOn, clipped to the range 0 to 100.
    /// </summary>
    protected static float DistanceToRectangle(RectangleF rectangleF, PointF point) {
      if (!rectangleF.Contains(point)) {
        return float.PositiveInfinity;
      }
      PointF r = rectangleF.ClosestPointOn(point);
      return point.Distance(r).Clip(0f, 100f);
    }

    /// <summary>
    /// Yields faint black pens starting at width plus 18 and shrinking by 3 while still wider than
    /// width, so width 2 gives 20, 17, 14, 11, 8 and 5. Each pen is disposed when the caller asks
    /// for the next one.
    /// </summary>
    public IEnumerable<Pen> ShadowPens(int width = 2) {
      int w = width + 18;
      while (w > width) {
        Pen sPen = new(new Color(0f, 0f, 0f, 0.02f), w){
          LineCap   = PenLineCap.Round,
          LineJoin  = PenLineJoin.Round,
        };
        yield return sPen;
        sPen.Dispose();
        w -= 3;
      }
    }

    /// <summary>
    /// Yields a single pen in the darkened colour of the given document, disposed once the caller
    /// continues the iteration.
    /// </summary>
    public IEnumerable<Pen> ShapePens(WhichDoc doc, int width = 2) {
      Pen cPen        = new(DiffImage.ColourAB(doc), width) {
        LineCap       = PenLineCap.Round,
        LineJoin      = PenLineJoin.Round,
      };
      yield return cPen;
      cPen.Dispose();
    }
  }
}

#region CausalWire class

/*============================================================================*/

using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Shapes;
using Rhino.Geometry;
using System;

namespace Grasshopper2.Parameters.Special
{
  internal sealed class CausalWire
  {
    #region Members

    /// <summary>
    /// Passed to BiArc.CreateInterpolated as its blend parameter; 0.5 sits halfway between the two
    /// ends.
    /// </summary>
    private const double InterpolationFactor = 0.5;
    private readonly BiArc _biarc;

    /*==========================================================================*/

    public CausalWire(PointF start, RectangleF target)
    {
      // All three properties and the biarc are fixed here; End must be resolved before the biarc,
      // which uses it.
      Start = start;
      Target = target;
      End = ResolveEndPoint(start, target);
      _biarc = BuildBiArc(start, End, target);
    }

    #endregion
    #region Properties

    /*==========================================================================*/

    public PointF Start { get; }

    /*==========================================================================*/

    public PointF End { get; }

    /*==========================================================================*/

    public RectangleF Target { get; }

    #endregion
    #region Methods

    /*==========================================================================*/

    public GraphicsPath CreateGraphicsPath()
    {
      GraphicsPath path = new GraphicsPath();

      // A null biarc yields an empty path, so callers always get a drawable path.
      if (_biarc == null)
        return path;

      AppendSegment(path, _biarc.A);
      AppendSegment(path, _biarc.B);

      return path;
    }

    /*==========================================================================*/

    private static void AppendSegment(GraphicsPath path, BiArcSegment segment)
    {
      // Invalid or missing segments are skipped, so a path may hold one segment or none.
      if (segment == null || !segment.IsValid)
        return;

      if (segment.IsLine)
        path.AddLine(segment.Line.From.ToPointF(), segment.Line.To.ToPointF());

      else if (segment.IsArc)
        path.AddArc((ArcF)segment.Arc);
    }

    /*==========================================================================*/

    private static PointF ResolveEndPoint(PointF start, RectangleF target)
    {
      // Centre of the rounded rectangle.
      float cx = 0.5f * target.Left + 0.5F * target.Right;
      float cy = 0.5f * target.Top + 0.5F * target.Bottom;

      // Inscribe a circle inside the parameter's rounded rectangle.
      float r = 0.5f * Math.Min(target.Width, target.Height);

      // Outward direction from the centre towards the source.
      float dx = start.X - cx;
      float dy = start.Y - cy;
      float d2 = dx * dx + dy * dy;

      PointF onCircle;
      // Guards the normalisation below against a zero radius or a division by a near-zero
      // distance.
      if (r <= 0f || d2 < 1e-6f)
      {
        // Degenerate: source coincides with centre, fall back to the centre.
        onCircle = new PointF(cx, cy);
      }
      else
      {
        // Scales the offset to length r, e.g. r=10 and source 30 px right of centre gives k=1/3
        // and a point 10 px right.
        float k = r / (float)Math.Sqrt(d2);
        onCircle = new PointF(cx + dx * k, cy + dy * k);
      }

      // Snap onto the nearer horizontal edge of the parameter, keeping
      // the circle-derived X.
      float dTop = Math.Abs(onCircle.Y - target.Top);
      float dBot = Math.Abs(onCircle.Y - target.Bottom);
      // On a tie the top edge wins.
      float yEdge = (dTop <= dBot) ? target.Top : target.Bottom;

      // Only Y is snapped, so for a wide target X stays within r of the centre rather than
      // reaching the corners.
      return new PointF(onCircle.X, yEdge);
    }

    /*==========================================================================*/

    private static BiArc BuildBiArc(PointF start, PointF end, RectangleF target)
    {
      // Centre of the target rectangle.
      float cx = 0.5f * target.Left + 0.5F * target.Right;
      float cy = 0.5f * target.Top + 0.5F * target.Bottom;

      // Source endpoint with a horizontal unit-X tangent.
      Point3d pFrom = new Point3d(start.X, start.Y, 0);
      // The wire always leaves its source heading in +X, whatever the source's position.
      Vector3d tFrom = new Vector3d(1, 0, 0);

      // Target endpoint: snapped onto the parameter's rounded rectangle.
      Point3d pTo = new Point3d(end.X, end.Y, 0);

      // End direction points from the snapped endpoint towards the parameter centre.
      Vector3d vTo = new Vector3d(cx - end.X, cy - end.Y, 0);

      // The end vector is not normalised; it is zero when End lies on the centre, which only a
      // zero-height target produces.
      return BiArc.CreateInterpolated(pFrom, tFrom, pTo, vTo, InterpolationFactor);
    }

    #endregion
  }
}

#endregion // CausalWire class

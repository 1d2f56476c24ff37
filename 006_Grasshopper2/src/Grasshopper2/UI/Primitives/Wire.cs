/*
 * Describes a connection between two points, drawn as a cubic Bezier curve whose colours come from
 * a skin and the per-end colour and selection flags. Render gets the curve from GetWireShape and
 * strokes it twice: an outer pen from the start colour, then an inner pen from the end colour. The
 * static GetWireShape needs no instance, and Straightness blends the curve toward a straight line.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Skinning;

namespace Grasshopper2.UI.Primitives
{
  public sealed class Wire
  {
    #region Init

    private Wire()
    { }

    public static Wire Create(PointF start, PointF end)
    {
      return new Wire
      {
        StartPoint = start,
        EndPoint = end,
        StartConnected = true,
        EndConnected = true,
        Straightness = 0f
      };
    }

    /// <summary>
    /// Unlike the other overload, this leaves StartConnected and EndConnected false.
    /// </summary>
    public static Wire Create(PointF start, PointF end, bool startSelected, bool endSelected)
    {
      return new Wire
      {
        StartPoint = start,
        EndPoint = end,
        StartSelected = startSelected,
        EndSelected = endSelected,
        Straightness = 0f
      };
    }

    #endregion Init

    #region Properties

    public PointF StartPoint { get; set; }

    public PointF EndPoint { get; set; }

    public Color? StartColour { get; set; }

    public Color? EndColour { get; set; }

    public bool StartConnected { get; set; }

    public bool EndConnected { get; set; }

    public bool StartSelected { get; set; }

    public bool EndSelected { get; set; }

    public float Straightness { get; set; }

    #endregion Properties

    #region Methods

    public void Render(Graphics graphics, WireSkin skin)
    {
      if (graphics == null) { throw new ArgumentNullException(nameof(graphics)); }
      if (skin == null) { throw new ArgumentNullException(nameof(skin)); }

      double distance = StartPoint.DistanceTo(EndPoint);
      // Wires shorter than one unit are skipped entirely, so nothing is drawn.
      if (distance < 1.0) { return; }

      Color s = skin.Normal;
      // Precedence for each end is its explicit colour, then its own selection, then the other
      // end's selection (half-selected), else Normal.
      if (StartColour != null) { s = StartColour.Value; }
      else if (StartSelected) { s = skin.Selected; }
      else if (EndSelected) { s = skin.HalfSelected; }

      Color t = skin.Normal;
      if (EndColour != null) { t = EndColour.Value; }
      else if (EndSelected) { t = skin.Selected; }
      else if (StartSelected) { t = skin.HalfSelected; }

      GraphicsPath shape = GetWireShape();

      //Outer part
      if (skin.Outer != null)
      {
        Pen outerPen = new Pen(s, 1);
        skin.Outer.AssignToPen(outerPen);
        graphics.DrawPath(outerPen, shape);
        outerPen.Dispose();
      }

      //Inner part
      if (skin.Inner != null)
      {
        Pen innerPen = new Pen(t.Lighten(1f), 1);
        skin.Inner.AssignToPen(innerPen);
        graphics.DrawPath(innerPen, shape);
        innerPen.Dispose();
      }

      shape.Dispose();
    }

    public GraphicsPath GetWireShape()
    {
      return GetWireShape(StartPoint, EndPoint, Straightness);
    }

    public static GraphicsPath GetWireShape(PointF startPoint, PointF endPoint, float straightness)
    {
      GraphicsPath path = new GraphicsPath();

      // A straightness of 1 or more gives a straight segment; values of 0 or less leave the full
      // curve, since the blend below only runs above zero.
      if (straightness >= 1f)
      {
        path.AddLine(startPoint, endPoint);
        return path;
      }
      
      //p1 -- p2
      //        \
      //         c1     
      //           \
      //				    c2
      //			    	 \
      //				      p3 -- p4

      PointF p1 = startPoint;
      PointF p2 = startPoint;
      PointF p3 = endPoint;
      PointF p4 = endPoint;

      float horizontalSepInit = 0.65f * Math.Abs(p1.Y - p4.Y);
      float horizontalSepExt = 0.55f * Math.Abs(p1.X - p4.X);
      // For a start of (0,0) and an end of (100,40), the two candidates are 26 and 55, so
      // p2=(55,0) and p3=(45,40), which keeps the end tangents horizontal.
      float horizontalSep = Math.Max(horizontalSepInit, horizontalSepExt);

      p2.X += horizontalSep;
      p3.X -= horizontalSep;

      //Moving control points towards target position
      if (straightness > 0f)
      {
        PointF c1 = p1 + 0.25f * (p4 - p1);
        PointF c2 = p1 + 0.75f * (p4 - p1);
        // With straightness 0.5 in that example, c1=(25,10) and c2=(75,30), so p2 becomes (40,5)
        // and p3 becomes (60,35).
        p2 += straightness * (c1 - p2);
        p3 += straightness * (c2 - p3);
      }

      path.AddBezier(p1, p2, p3, p4);
      return path;
    }

    #endregion Methods
  }
}

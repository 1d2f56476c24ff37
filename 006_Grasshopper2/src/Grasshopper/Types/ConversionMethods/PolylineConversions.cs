/*
 * Turns rectangles, triangles, lines and curve-like geometry into Rhino Polylines, grading each
 * result with a Merit. Circles, arcs and ellipses become NURBS curves and share the Curve
 * overload. That overload keeps exact polylines and approximates everything else.
 */
using Grasshopper.Extensions;
using Grasshopper.Types.Conversion;
using Rhino;
using Rhino.Geometry;

using Grasshopper.Types.Shapes;

namespace Grasshopper.Types.ConversionMethods
{
  public class PolylineConversions : ConversionRepository
  {
    #region Messaging
    static readonly string CurveMessage =
      FormatMessage("Curve", "Polyline", "The curve is approximated using a five degree angle tolerance.");
    #endregion

    public static Merit Convert(Rectangle3d from, out Polyline to, out string message)
    {
      to = from.ToPolyline();
      message = null;
      return Merit.Fair;
    }
    public static Merit Convert(Triangle from, out Polyline to, out string message)
    {
      to = from.ToPolyline();
      message = null;
      return Merit.Fair;
    }
    public static Merit Convert(Triangle3d from, out Polyline to, out string message)
    {
      to = from.ToPolyline();
      message = null;
      return Merit.Fair;
    }
    public static Merit Convert(Line from, out Polyline to, out string message)
    {
      to = new Polyline(new[] { from.From, from.To });
      message = null;
      return Merit.Direct;
    }
    public static Merit Convert(Circle from, out Polyline to, out string message) =>
      Convert(from.ToNurbsCurve(), out to, out message);
    public static Merit Convert(Arc from, out Polyline to, out string message) =>
      Convert(from.ToNurbsCurve(), out to, out message);
    public static Merit Convert(Ellipse from, out Polyline to, out string message) =>
      Convert(from.ToNurbsCurve(), out to, out message);
    /// <summary>
    /// Curves that already are polylines pass through unchanged as Direct. Other curves are
    /// approximated with a deviation tolerance of 0.1 and an angle tolerance of 5°, with no minimum
    /// or maximum edge length. A null approximation yields Zilch.
    /// </summary>
    public static Merit Convert(Curve from, out Polyline to, out string message)
    {
      if (from.TryGetPolyline(out to))
      {
        message = null;
        return Merit.Direct;
      }

      var pCurve = from.ToPolyline(0.1, RhinoMath.ToRadians(5), 0, double.PositiveInfinity);
      if (pCurve is null)
      {
        message = "Curve could not be converted to a polyline.";
        return Merit.Zilch;
      }

      to = pCurve.ToPolyline();
      message = CurveMessage;
      return Merit.Plausible;
    }
  }
}

using Grasshopper.Extensions;
using Grasshopper.Types.Conversion;
using Rhino.Geometry;

using Grasshopper.Types.Shapes;

namespace Grasshopper.Types.ConversionMethods
{
  /* Selection for RECTANGLE:
       Â plane
       Â line
       Â circle
       Â arc
       Â ellipse
       Â curve
       Â box
       Â bounding box
  */
  public class RectangleConversions : ConversionRepository
  {
    #region Messaging
    static readonly string PlaneMessage =
      FormatMessage("Plane", "Rectangle", "A unit square on the plane origin is created.");
    static readonly string CurveMessage =
      FormatMessage("Curve", "Rectangle", "The curve bounding rectangle is used.");
    static readonly string BoxMessage =
      FormatMessage("Box", "Rectangle", "The boundary of the box in its XY plane is used.");
    #endregion

    public static Merit Convert(Plane from, out Rectangle3d to, out string message)
    {
      // The intervals run from -1 to 1, so the square is centred on the origin and has side length
      // 2.
      to = new Rectangle3d(from, new Interval(-1, 1), new Interval(-1, 1));
      message = PlaneMessage;
      return Merit.Strange;
    }
    public static Merit Convert(Line from, out Rectangle3d to, out string message)
    {
      // The plane X axis follows the line, so a zero-width Y interval gives a rectangle along the
      // line with no thickness.
      var pl = new Plane(from.From, from.Direction, from.Direction.CreatePerpendicular());
      to = new Rectangle3d(pl, new Interval(0, from.Length), new Interval(0, 0));
      message = CurveMessage;
      return Merit.Plausible;
    }
    public static Merit Convert(Circle from, out Rectangle3d to, out string message)
    {
      to = new Rectangle3d(from.Plane, new Interval(-from.Radius, from.Radius), new Interval(-from.Radius, from.Radius));
      message = CurveMessage;
      return Merit.Plausible;
    }

    /// <summary>
    /// Converting arcs to rectangles requires them to be positioned on the XY plane,
    /// This means that the original Z-Height value of the arc does not affect the resulting rectangel.
    /// </summary>
    public static Merit Convert(Arc from, out Rectangle3d to, out string message)
    {
      var arc = from;
      // Arc is a struct, so this transforms a local copy into world XY coordinates and the
      // argument is unchanged.
      arc.Transform(Transform.PlaneToPlane(from.Plane, Plane.WorldXY));

      var bbox = arc.BoundingBox();

      message = CurveMessage;
      // The extents measured in world XY are placed back on the arc's own plane, so they become
      // local coordinates there.
      to = new Rectangle3d(from.Plane, new Interval(bbox.Min.X, bbox.Max.X), new Interval(bbox.Min.Y, bbox.Max.Y));
      return Merit.Plausible;
    }
    public static Merit Convert(Ellipse from, out Rectangle3d to, out string message)
    {
      to = new Rectangle3d(from.Plane, new Interval(-from.Radius1, from.Radius1), new Interval(-from.Radius2, from.Radius2));
      message = CurveMessage;
      return Merit.Plausible;
    }

    public static Merit Convert(Curve from, out Rectangle3d to, out string message)
    {
      // The TryGetPlane result is ignored, so a non-planar curve still gets whatever plane is
      // returned.
      from.TryGetPlane(out var plane);
      from.GetBoundingBox(plane, out var bbox);

      message = CurveMessage;
      to = new Rectangle3d(plane, bbox.X, bbox.Y);
      return Merit.Plausible;
    }
    public static Merit Convert(BoundingBox from, out Rectangle3d to, out string message)
    {
      // Only the X and Y ranges are kept on world XY, so the Z extent is lost.
      to = new Rectangle3d(Plane.WorldXY, new Interval(from.Min.X, from.Max.X), new Interval(from.Min.Y, from.Max.Y));

      message = BoxMessage;
      return Merit.Plausible;
    }

    /// <summary>
    /// Converting boxes to rectangles requires them to use their XY plane,
    /// This means that the Z-Height value of the box does not affect this conversion.
    /// </summary>
    public static Merit Convert(Box from, out Rectangle3d to, out string message)
    {
      to = new Rectangle3d(from.Plane, from.X, from.Y);
      message = BoxMessage;
      return Merit.Plausible;
    }
  }
}

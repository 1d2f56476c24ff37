/*
 * Adds paired extension methods on IWriter and IReader that store colours, Eto drawing shapes,
 * Grasshopper values, Rhino geometry, display materials and Rhino CommonObject instances at a
 * named location. Most pairs flatten a value into one numeric array of ints, floats or doubles.
 * The reader then checks the array length and throws StorableException when it differs, so a
 * writer and its reader must keep the same element order. A few readers accept more than one
 * length, and several array pairs leave the flattening to coordinate helpers. Materials go into a
 * nested child writer as named fields, and CommonObject instances pass through BinaryFormatter,
 * which tries a series of Rhino versions until one succeeds.
 */
namespace Grasshopper.Extensions
{
  using System;
  using System.IO;
  using System.Runtime.Serialization;
  using System.Runtime.Serialization.Formatters.Binary;
  using Eto.Drawing;
  using Eto.Forms;
  using GrasshopperIO;
  using Rhino.Display;
  using Rhino.FileIO;
  using Rhino.Geometry;
  using Rhino.Runtime;

  /// <summary>
  /// Each name is shared by a write overload on IWriter and a read overload on IReader. Changing
  /// the array layout of one without the other makes items written earlier read back wrongly or
  /// throw.
  /// </summary>
  public static class IoExtensionMethods
  {
    #region System.Drawing

    /// <summary>
    /// ToArgb packs the colour into a single 32-bit integer with alpha in the highest byte, so the
    /// whole colour takes one Integer32 item.
    /// </summary>
    public static void GdiColor(this IWriter writer, Name location, System.Drawing.Color colour)
    {
      writer.Integer32(location, colour.ToArgb());
    }

    /// <summary>
    /// FromArgb unpacks the four channels from the integer written above, so the colour comes back
    /// with the same channel bytes.
    /// </summary>
    public static System.Drawing.Color GdiColor(this IReader reader, Name location)
    {
      return System.Drawing.Color.FromArgb(reader.Integer32(location));
    }

    #endregion

    #region Eto Drawing

    /// <summary>
    /// Always writes four floats in R, G, B, A order, using the channel values as Eto holds them
    /// rather than bytes.
    /// </summary>
    public static void EtoColor(this IWriter writer, Name location, Color colour)
    {
      writer.Number32Array(
        location,
        colour.R, colour.G, colour.B, colour.A);
    }

    /// <summary>
    /// Accepts three layouts, chosen by length. One value is a grey level, so [0.5] gives R = G = B
    /// = 0.5 with alpha 1. Three values are RGB with alpha 1, and four are RGBA as the writer above
    /// stores them. Any other length, including zero, throws.
    /// </summary>
    public static Color EtoColor(this IReader reader, Name location)
    {
      float[] f = reader.Number32Array(location);
      if (f.Length == 1)
        return new Color(f[0], f[0], f[0], 1.0f);
      if (f.Length == 3)
        return new Color(f[0], f[1], f[2], 1.0f);
      if (f.Length == 4)
        return new Color(f[0], f[1], f[2], f[3]);

      throw new StorableException("Colour not stored as an array of 1, 3, or 4 floats.");
    }

    /// <summary>
    /// Stores the integer point as [X, Y].
    /// </summary>
    public static void EtoPoint(this IWriter writer, Name location, Eto.Drawing.Point point)
    {
      writer.Integer32Array(
        location,
        point.X,
        point.Y);
    }

    public static Eto.Drawing.Point EtoPoint(this IReader reader, Name location)
    {
      int[] a = reader.Integer32Array(location);
      // Only the two-integer layout of the writer above is accepted. An empty or longer array
      // throws instead of being padded or cut.
      if (a.Length != 2)
        throw new StorableException("Point not stored as an array of 2 integers.");

      return new Eto.Drawing.Point(a[0], a[1]);
    }

    /// <summary>
    /// Same [X, Y] layout as EtoPoint, but with floats, so a PointF item and a Point item are read
    /// through different array kinds.
    /// </summary>
    public static void EtoPointF(this IWriter writer, Name location, PointF point)
    {
      writer.Number32Array(
        location,
        point.X,
        point.Y);
    }

    public static PointF EtoPointF(this IReader reader, Name location)
    {
      float[] a = reader.Number32Array(location);
      if (a.Length != 2)
        throw new StorableException("Point not stored as an array of 2 floats.");

      return new PointF(a[0], a[1]);
    }

    /// <summary>
    /// Interleaves coordinates so that point p fills slots 2p and 2p+1. For example, (1, 2) and (3,
    /// 4) become [1, 2, 3, 4], and an empty array writes an empty float array.
    /// </summary>
    public static void EtoPointFArray(this IWriter writer, Name location, PointF[] points)
    {
      float[] chunk = new float[points.Length * 2];
      for (int p = 0; p < points.Length; p++)
      {
        chunk[2 * p + 0] = points[p].X;
        chunk[2 * p + 1] = points[p].Y;
      }

      writer.Number32Array(location, chunk);
    }

    /// <summary>
    /// Rebuilds the points in pairs from the interleaved layout. An odd count cannot split into
    /// pairs and throws, zero values give an empty array, and six values give three points.
    /// </summary>
    public static PointF[] EtoPointFArray(this IReader reader, Name location)
    {
      float[] chunk = reader.Number32Array(location);
      if (chunk.Length % 2 != 0)
        throw new StorableException("PointF array must have an even number of values.");

      PointF[] points = new PointF[chunk.Length / 2];
      for (int p = 0; p < points.Length; p++)
        points[p] = new PointF(chunk[2 * p + 0], chunk[2 * p + 1]);
      return points;
    }

    /// <summary>
    /// Width before Height, as two integers.
    /// </summary>
    public static void EtoSize(this IWriter writer, Name location, Size size)
    {
      writer.Integer32Array(
        location,
        size.Width,
        size.Height);
    }

    /// <summary>
    /// The two integers go to the Size constructor in the order they were written.
    /// </summary>
    public static Size EtoSize(this IReader reader, Name location)
    {
      int[] a = reader.Integer32Array(location);
      if (a.Length != 2)
        throw new StorableException("Size not stored as an array of 2 integers.");

      return new Size(a[0], a[1]);
    }

    /// <summary>
    /// Float version of EtoSize with the same Width, Height order.
    /// </summary>
    public static void EtoSizeF(this IWriter writer, Name location, SizeF size)
    {
      writer.Number32Array(
        location,
        size.Width,
        size.Height);
    }

    public static SizeF EtoSizeF(this IReader reader, Name location)
    {
      float[] a = reader.Number32Array(location);
      if (a.Length != 2)
        throw new StorableException("SizeF not stored as an array of 2 floats.");

      return new SizeF(a[0], a[1]);
    }

    /// <summary>
    /// Start point before End point, each as X then Y, for four floats.
    /// </summary>
    public static void EtoLineF(this IWriter writer, Name location, LineF line)
    {
      writer.Number32Array(
        location,
        line.Start.X,
        line.Start.Y,
        line.End.X,
        line.End.Y);
    }

    public static LineF EtoLineF(this IReader reader, Name location)
    {
      float[] a = reader.Number32Array(location);
      if (a.Length != 4)
        throw new StorableException("LineF not stored as an array of 4 floats.");

      // The LineF constructor receives start X, start Y, end X, end Y in write order.
      return new LineF(a[0], a[1], a[2], a[3]);
    }

    /// <summary>
    /// Control points P0 to P3 in order, each as X then Y, for eight floats.
    /// </summary>
    public static void EtoBezierF(this IWriter writer, Name location, BezierF bezier)
    {
      writer.Number32Array(
        location,
        bezier.P0.X,
        bezier.P0.Y,
        bezier.P1.X,
        bezier.P1.Y,
        bezier.P2.X,
        bezier.P2.Y,
        bezier.P3.X,
        bezier.P3.Y);
    }

    public static BezierF EtoBezierF(this IReader reader, Name location)
    {
      float[] a = reader.Number32Array(location);
      if (a.Length != 8)
        throw new StorableException("BezierF not stored as an array of 8 floats.");

      return new BezierF(a[0], a[1], a[2], a[3], a[4], a[5], a[6], a[7]);
    }

    /// <summary>
    /// Centre X and Y followed by the radius, for three floats.
    /// </summary>
    public static void EtoCircleF(this IWriter writer, Name location, CircleF circle)
    {
      writer.Number32Array(
        location,
        circle.Centre.X,
        circle.Centre.Y,
        circle.Radius);
    }

    public static CircleF EtoCircleF(this IReader reader, Name location)
    {
      float[] a = reader.Number32Array(location);
      if (a.Length != 3)
        throw new StorableException("CircleF not stored as an array of 3 floats.");

      return new CircleF(a[0], a[1], a[2]);
    }

    /// <summary>
    /// Centre X, centre Y, radius, then Start and Sweep as ArcF holds them. The reader passes all
    /// five values to the ArcF constructor in this same order.
    /// </summary>
    public static void EtoArcF(this IWriter writer, Name location, ArcF arc)
    {
      writer.Number32Array(
        location,
        arc.Centre.X,
        arc.Centre.Y,
        arc.Radius,
        arc.Start,
        arc.Sweep);
    }

    public static ArcF EtoArcF(this IReader reader, Name location)
    {
      float[] a = reader.Number32Array(location);
      if (a.Length != 5)
        throw new StorableException("ArcF not stored as an array of 5 floats.");

      return new ArcF(a[0], a[1], a[2], a[3], a[4]);
    }

    /// <summary>
    /// Centre X and Y, then RadiusX, RadiusY and Angle, for five floats.
    /// </summary>
    public static void EtoEllipseF(this IWriter writer, Name location, EllipseF ellipse)
    {
      writer.Number32Array(
        location,
        ellipse.Centre.X,
        ellipse.Centre.Y,
        ellipse.RadiusX,
        ellipse.RadiusY,
        ellipse.Angle);
    }

    public static EllipseF EtoEllipseF(this IReader reader, Name location)
    {
      float[] a = reader.Number32Array(location);
      if (a.Length != 5)
        throw new StorableException("EllipseF not stored as an array of 5 floats.");

      // The first two values rebuild the centre point, and the remaining three go to the
      // constructor in write order.
      return new EllipseF(new PointF(a[0], a[1]), a[2], a[3], a[4]);
    }

    /// <summary>
    /// Stores Left, Top, Width, Height rather than two corners, and the reader's constructor takes
    /// them in that order.
    /// </summary>
    public static void EtoRectangle(this IWriter writer, Name location, Rectangle rectangle)
    {
      writer.Integer32Array(
        location,
        rectangle.Left,
        rectangle.Top,
        rectangle.Width,
        rectangle.Height);
    }

    public static Rectangle EtoRectangle(this IReader reader, Name location)
    {
      int[] a = reader.Integer32Array(location);
      if (a.Length != 4)
        throw new StorableException("Rectangle not stored as an array of 4 integers.");

      return new Rectangle(a[0], a[1], a[2], a[3]);
    }

    /// <summary>
    /// Float version of EtoRectangle with the same Left, Top, Width, Height order.
    /// </summary>
    public static void EtoRectangleF(this IWriter writer, Name location, RectangleF rectangle)
    {
      writer.Number32Array(
        location,
        rectangle.Left,
        rectangle.Top,
        rectangle.Width,
        rectangle.Height);
    }

    public static RectangleF EtoRectangleF(this IReader reader, Name location)
    {
      float[] a = reader.Number32Array(location);
      if (a.Length != 4)
        throw new StorableException("RectangleF not stored as an array of 4 floats.");

      return new RectangleF(a[0], a[1], a[2], a[3]);
    }

    /// <summary>
    /// Horizontal before Vertical, as two floats.
    /// </summary>
    public static void EtoRotation(this IWriter writer, Name location, RotationF rotation)
    {
      writer.Number32Array(
        location,
        rotation.Horizontal,
        rotation.Vertical);
    }

    public static RotationF EtoRotation(this IReader reader, Name location)
    {
      float[] a = reader.Number32Array(location);
      if (a.Length != 2)
        throw new StorableException("Rotation not stored as an array of 2 floats.");

      return new RotationF(a[0], a[1]);
    }

    /// <summary>
    /// Uses 64-bit numbers for all eight values even though the boundary is a float rectangle. The
    /// last four are passed back to the FrameF constructor without a cast, so they are doubles and
    /// would lose precision as floats. The order is boundary X, Y, width and height, then the X
    /// range min and max, then the Y range min and max.
    /// </summary>
    public static void EtoFrameF(this IWriter writer, Name location, FrameF frame)
    {
      var x = frame.Boundary.X;
      var y = frame.Boundary.Y;
      var w = frame.Boundary.Width;
      var h = frame.Boundary.Height;
      var u0 = frame.X.Min;
      var u1 = frame.X.Max;
      var v0 = frame.Y.Min;
      var v1 = frame.Y.Max;
      writer.Number64Array(
        location,
        x, y, w, h,
        u0, u1, v0, v1);
    }

    public static FrameF EtoFrameF(this IReader reader, Name location)
    {
      double[] a = reader.Number64Array(location);
      if (a.Length != 8)
        throw new StorableException("FrameF not stored as an array of 8 doubles.");
      // Casts the first four doubles back to float for the RectangleF. They were written from
      // floats, so the round trip gives the same values.
      return new FrameF(
        new RectangleF((float)a[0], (float)a[1], (float)a[2], (float)a[3]),
        a[4], a[5], a[6], a[7]);
    }

    /// <summary>
    /// Encodes the bitmap as PNG bytes in a byte array item. A null bitmap writes nothing, which
    /// leaves the location empty.
    /// </summary>
    public static void EtoBitmap(this IWriter writer, Name location, Bitmap bitmap)
    {
      if (bitmap == null)
        return;

      writer.Integer8Array(location, bitmap.ToByteArray(ImageFormat.Png));
    }

    /// <summary>
    /// Mirrors the writer's null case: an absent location yields null instead of an exception.
    /// Present bytes go to the Bitmap constructor that takes encoded image data.
    /// </summary>
    public static Bitmap EtoBitmap(this IReader reader, Name location)
    {
      if (!reader.HasItem(location))
        return null;
      return new Bitmap(reader.Integer8Array(location));
    }

    #endregion

    #region Grassopper

    /// <summary>
    /// A null nomen is replaced by one with empty name strings, null optional parts, zero and
    /// Rank.Normal. This means a Storable item is written at the location whatever the input.
    /// </summary>
    public static void Nomen(this IWriter writer, Name location, Grasshopper.UI.Nomen nomen)
    {
      if (nomen == null)
        nomen = new Grasshopper.UI.Nomen(
          string.Empty,
          string.Empty,
          null, null,
          0,
          Grasshopper.UI.Rank.Normal,
          null);

      writer.Storable(location, nomen);
    }

    public static Grasshopper.UI.Nomen Nomen(this IReader reader, Name location)
    {
      return reader.Storable<Grasshopper.UI.Nomen>(location);
    }

    /// <summary>
    /// Unlike Nomen, a null function writes nothing, so the location stays empty.
    /// </summary>
    public static void Function(this IWriter writer, Name location, Grasshopper.Types.Functions.Function function)
    {
      if (function != null)
        writer.Storable(location, function);
    }

    public static Grasshopper.Types.Functions.Function Function(this IReader reader, Name location)
    {
      return reader.Storable<Grasshopper.Types.Functions.Function>(location);
    }

    /// <summary>
    /// Drops Z when it equals 0.0, storing two doubles instead of three. For example, (1, 2, 0) is
    /// stored as [1, 2] and (1, 2, 3) as [1, 2, 3].
    /// </summary>
    public static void SpatialVector(this IWriter writer, Name location, Grasshopper.Geometry.SpatialTree.Locus vector)
    {
      if (vector.Z.Equals(0.0))
        writer.Number64Array(
          location,
          vector.X,
          vector.Y);
      else
        writer.Number64Array(
          location,
          vector.X,
          vector.Y,
          vector.Z);
    }

    /// <summary>
    /// Accepts both layouts of the writer. Two values get Z = 0.0, so [1, 2] reads back as (1, 2,
    /// 0). Any other length throws.
    /// </summary>
    public static Grasshopper.Geometry.SpatialTree.Locus SpatialVector(this IReader reader, Name location)
    {
      double[] a = reader.Number64Array(location);
      if (a.Length == 2)
        return new Grasshopper.Geometry.SpatialTree.Locus(a[0], a[1], 0.0);
      if (a.Length == 3)
        return new Grasshopper.Geometry.SpatialTree.Locus(a[0], a[1], a[2]);

      throw new StorableException("SpatialVector not stored as an array of 2 or 3 doubles.");
    }

    /// <summary>
    /// ToCoordinateArray flattens the vectors and ToSpatialVectorArray rebuilds them, so those two
    /// helpers must agree on the layout. No length check happens here.
    /// </summary>
    public static void SpatialVectorArray(this IWriter writer, Name location, Grasshopper.Geometry.SpatialTree.Locus[] vector)
    {
      writer.Number64Array(location, vector.ToCoordinateArray());
    }

    public static Grasshopper.Geometry.SpatialTree.Locus[] SpatialVectorArray(this IReader reader, Name location)
    {
      double[] a = reader.Number64Array(location);
      return a.ToSpatialVectorArray();
    }

    #endregion

    #region Rhino.Geometry

    /// <summary>
    /// T0 then T1, kept as given, so a decreasing interval stays decreasing after a round trip.
    /// </summary>
    public static void Interval(this IWriter writer, Name location, Interval interval)
    {
      writer.Number64Array(
        location,
        interval.T0,
        interval.T1);
    }

    public static Interval Interval(this IReader reader, Name location)
    {
      double[] a = reader.Number64Array(location);
      // Exactly two doubles are required. The Interval constructor receives them unsorted.
      if (a.Length != 2)
        throw new StorableException("Interval not stored as an array of 2 doubles.");

      return new Interval(a[0], a[1]);
    }

    /// <summary>
    /// Stores X and Y as two doubles, the same layout Vector2d uses, so the item kind alone does
    /// not tell a point from a vector.
    /// </summary>
    public static void Point2d(this IWriter writer, Name location, Point2d point)
    {
      writer.Number64Array(
        location,
        point.X,
        point.Y);
    }

    public static Point2d Point2d(this IReader reader, Name location)
    {
      double[] a = reader.Number64Array(location);
      if (a.Length != 2)
        throw new StorableException("Point2d not stored as an array of 2 doubles.");

      return new Point2d(a[0], a[1]);
    }

    /// <summary>
    /// As with the other array pairs, the layout belongs to ToCoordinateArray and ToPoint2dArray.
    /// These methods only move the flat double array.
    /// </summary>
    public static void Point2dArray(this IWriter writer, Name location, Point2d[] points)
    {
      writer.Number64Array(location, points.ToCoordinateArray());
    }

    public static Point2d[] Point2dArray(this IReader reader, Name location)
    {
      double[] a = reader.Number64Array(location);
      return a.ToPoint2dArray();
    }

    /// <summary>
    /// X, Y, Z as three doubles, the same layout Vector3d uses.
    /// </summary>
    public static void Point3d(this IWriter writer, Name location, Point3d point)
    {
      writer.Number64Array(
        location,
        point.X,
        point.Y,
        point.Z);
    }

    public static Point3d Point3d(this IReader reader, Name location)
    {
      double[] a = reader.Number64Array(location);
      if (a.Length != 3)
        throw new StorableException("Point3d not stored as an array of 3 doubles.");

      return new Point3d(a[0], a[1], a[2]);
    }

    /// <summary>
    /// Point3dArray is also the storage used by Polyline below, so changing this layout changes
    /// polyline items too.
    /// </summary>
    public static void Point3dArray(this IWriter writer, Name location, Point3d[] points)
    {
      writer.Number64Array(location, points.ToCoordinateArray());
    }

    public static Point3d[] Point3dArray(this IReader reader, Name location)
    {
      double[] a = reader.Number64Array(location);
      return a.ToPoint3dArray();
    }

    /// <summary>
    /// X and Y as two doubles.
    /// </summary>
    public static void Vector2d(this IWriter writer, Name location, Vector2d vector)
    {
      writer.Number64Array(
        location,
        vector.X,
        vector.Y);
    }

    public static Vector2d Vector2d(this IReader reader, Name location)
    {
      double[] a = reader.Number64Array(location);
      if (a.Length != 2)
        throw new StorableException("Vector2d not stored as an array of 2 doubles.");

      return new Vector2d(a[0], a[1]);
    }

    /// <summary>
    /// X, Y, Z as three doubles.
    /// </summary>
    public static void Vector3d(this IWriter writer, Name location, Vector3d vector)
    {
      writer.Number64Array(
        location,
        vector.X,
        vector.Y,
        vector.Z);
    }

    public static Vector3d Vector3d(this IReader reader, Name location)
    {
      double[] a = reader.Number64Array(location);
      if (a.Length != 3)
        throw new StorableException("Vector3d not stored as an array of 3 doubles.");

      return new Vector3d(a[0], a[1], a[2]);
    }

    /// <summary>
    /// Flattening and rebuilding are done by ToCoordinateArray and ToVector3dArray, with no length
    /// check here.
    /// </summary>
    public static void Vector3dArray(this IWriter writer, Name location, Vector3d[] vectors)
    {
      writer.Number64Array(location, vectors.ToCoordinateArray());
    }

    public static Vector3d[] Vector3dArray(this IReader reader, Name location)
    {
      double[] a = reader.Number64Array(location);
      return a.ToVector3dArray();
    }

    /// <summary>
    /// Stores the origin, X axis and Y axis as nine doubles. The Z axis is not stored because the
    /// Plane constructor derives it from the two stored axes.
    /// </summary>
    public static void Plane(this IWriter writer, Name location, Plane plane)
    {
      writer.Number64Array(
        location,
        plane.OriginX, plane.OriginY, plane.OriginZ,
        plane.XAxis.X, plane.XAxis.Y, plane.XAxis.Z,
        plane.YAxis.X, plane.YAxis.Y, plane.YAxis.Z);
    }

    public static Plane Plane(this IReader reader, Name location)
    {
      double[] a = reader.Number64Array(location);
      if (a.Length != 9)
        throw new StorableException("Plane not stored as an array of 9 doubles.");

      // Slots 0 to 2 are the origin, 3 to 5 the X axis and 6 to 8 the Y axis. Every plane-based
      // shape below reuses this nine-value prefix.
      Point3d o = new Point3d(a[0], a[1], a[2]);
      Vector3d x = new Vector3d(a[3], a[4], a[5]);
      Vector3d y = new Vector3d(a[6], a[7], a[8]);
      return new Plane(o, x, y);
    }

    /// <summary>
    /// From point then To point, each as X, Y, Z, for six doubles.
    /// </summary>
    public static void Line(this IWriter writer, Name location, Line line)
    {
      writer.Number64Array(
        location,
        line.FromX, line.FromY, line.FromZ,
        line.ToX, line.ToY, line.ToZ);
    }

    public static Line Line(this IReader reader, Name location)
    {
      double[] a = reader.Number64Array(location);
      if (a.Length != 6)
        throw new StorableException("Line not stored as an array of 6 doubles.");

      return new Line(
        a[0], a[1], a[2],
        a[3], a[4], a[5]);
    }

    /// <summary>
    /// Stores the centre in the place of the plane origin, then the plane's X and Y axes and the
    /// radius, for ten doubles. The reader rebuilds the plane with the centre as its origin.
    /// </summary>
    public static void Circle(this IWriter writer, Name location, Circle circle)
    {
      writer.Number64Array(
        location,
        circle.Center.X, circle.Center.Y, circle.Center.Z,
        circle.Plane.XAxis.X, circle.Plane.XAxis.Y, circle.Plane.XAxis.Z,
        circle.Plane.YAxis.X, circle.Plane.YAxis.Y, circle.Plane.YAxis.Z,
        circle.Radius);
    }

    public static Circle Circle(this IReader reader, Name location)
    {
      double[] a = reader.Number64Array(location);
      if (a.Length != 10)
        throw new StorableException("Circle not stored as an array of 10 doubles.");

      return new Circle(
        new Plane(
          new Point3d(a[0], a[1], a[2]),
          new Vector3d(a[3], a[4], a[5]),
          new Vector3d(a[6], a[7], a[8])),
        a[9]);
    }

    /// <summary>
    /// Uses the same first ten values as Circle, followed by the two ends of AngleDomain, for
    /// twelve doubles.
    /// </summary>
    public static void Arc(this IWriter writer, Name location, Arc arc)
    {
      writer.Number64Array(
        location,
        arc.Center.X, arc.Center.Y, arc.Center.Z,
        arc.Plane.XAxis.X, arc.Plane.XAxis.Y, arc.Plane.XAxis.Z,
        arc.Plane.YAxis.X, arc.Plane.YAxis.Y, arc.Plane.YAxis.Z,
        arc.Radius,
        arc.AngleDomain.T0, arc.AngleDomain.T1);
    }

    public static Arc Arc(this IReader reader, Name location)
    {
      double[] a = reader.Number64Array(location);
      if (a.Length != 12)
        throw new StorableException("Arc not stored as an array of 12 doubles.");

      // Rebuilds the circle from the first ten values, then applies the angle interval from slots
      // 10 and 11.
      return new Arc(
        new Circle(
          new Plane(
            new Point3d(a[0], a[1], a[2]),
            new Vector3d(a[3], a[4], a[5]),
            new Vector3d(a[6], a[7], a[8])),
          a[9]),
        new Interval(a[10], a[11]));
    }

    /// <summary>
    /// Writes the 4x4 matrix row by row, M00 to M03, then M10 and so on, for sixteen doubles.
    /// </summary>
    public static void Transform(this IWriter writer, Name location, Transform transform)
    {
      writer.Number64Array(
        location,
        transform.M00, transform.M01, transform.M02, transform.M03,
        transform.M10, transform.M11, transform.M12, transform.M13,
        transform.M20, transform.M21, transform.M22, transform.M23,
        transform.M30, transform.M31, transform.M32, transform.M33);
    }

    public static Transform Transform(this IReader reader, Name location)
    {
      double[] a = reader.Number64Array(location);
      if (a.Length != 16)
        throw new StorableException("Transform not stored as an array of 16 doubles.");

      // Each of the sixteen elements is assigned from the array in that row order, so the starting
      // value of the new Transform does not matter.
      return new Transform
      {
        M00 = a[0],
        M01 = a[1],
        M02 = a[2],
        M03 = a[3],
        M10 = a[4],
        M11 = a[5],
        M12 = a[6],
        M13 = a[7],
        M20 = a[8],
        M21 = a[9],
        M22 = a[10],
        M23 = a[11],
        M30 = a[12],
        M31 = a[13],
        M32 = a[14],
        M33 = a[15]
      };
    }

    /// <summary>
    /// Min corner then max corner, for six doubles.
    /// </summary>
    public static void BoundingBox(this IWriter writer, Name location, BoundingBox box)
    {
      writer.Number64Array(
        location,
        box.Min.X, box.Min.Y, box.Min.Z,
        box.Max.X, box.Max.Y, box.Max.Z);
    }

    public static Rhino.Geometry.BoundingBox BoundingBox(this IReader reader, Name location)
    {
      double[] a = reader.Number64Array(location);
      if (a.Length != 6)
        throw new StorableException("BoundingBox not stored as an array of 6 doubles.");

      // The six values go to the constructor in the same min-then-max order.
      return new Rhino.Geometry.BoundingBox(
        a[0], a[1], a[2],
        a[3], a[4], a[5]);
    }

    /// <summary>
    /// Nine plane values followed by the X, Y and Z intervals as T0, T1 pairs, for fifteen doubles
    /// in all.
    /// </summary>
    public static void Box(this IWriter writer, Name location, Box box)
    {
      writer.Number64Array(
        location,
        box.Plane.OriginX, box.Plane.OriginY, box.Plane.OriginZ,
        box.Plane.XAxis.X, box.Plane.XAxis.Y, box.Plane.XAxis.Z,
        box.Plane.YAxis.X, box.Plane.YAxis.Y, box.Plane.YAxis.Z,
        box.X.T0, box.X.T1,
        box.Y.T0, box.Y.T1,
        box.Z.T0, box.Z.T1);
    }

    public static Box Box(this IReader reader, Name location)
    {
      double[] a = reader.Number64Array(location);
      if (a.Length != 15)
        throw new StorableException("Box not stored as an array of 15 doubles.");

      Plane plane = new Plane(
        new Point3d(a[0], a[1], a[2]),
        new Vector3d(a[3], a[4], a[5]),
        new Vector3d(a[6], a[7], a[8]));
      // Slots 9 to 14 become three intervals. For example, a tail of [0, 1, 0, 2, 0, 3] gives X
      // from 0 to 1, Y from 0 to 2 and Z from 0 to 3.
      Interval X = new Interval(a[9], a[10]);
      Interval Y = new Interval(a[11], a[12]);
      Interval Z = new Interval(a[13], a[14]);
      return new Box(plane, X, Y, Z);
    }

    /// <summary>
    /// Stores the equatorial plane's nine values and then the radius, for ten doubles. The reader
    /// passes that plane and radius back to the Sphere constructor.
    /// </summary>
    public static void Sphere(this IWriter writer, Name location, Sphere sphere)
    {
      writer.Number64Array(
        location,
        sphere.EquatorialPlane.OriginX, sphere.EquatorialPlane.OriginY, sphere.EquatorialPlane.OriginZ,
        sphere.EquatorialPlane.XAxis.X, sphere.EquatorialPlane.XAxis.Y, sphere.EquatorialPlane.XAxis.Z,
        sphere.EquatorialPlane.YAxis.X, sphere.EquatorialPlane.YAxis.Y, sphere.EquatorialPlane.YAxis.Z,
        sphere.Radius);
    }

    public static Sphere Sphere(this IReader reader, Name location)
    {
      double[] a = reader.Number64Array(location);
      if (a.Length != 10)
        throw new StorableException("Sphere not stored as an array of 10 doubles.");

      return new Sphere(
        new Plane(
          new Point3d(a[0], a[1], a[2]),
          new Vector3d(a[3], a[4], a[5]),
          new Vector3d(a[6], a[7], a[8])),
        a[9]);
    }

    /// <summary>
    /// Nine plane values, then Height, Radius1, Radius2 and Wall, for thirteen doubles. The reader
    /// hands the last four to the constructor in that order.
    /// </summary>
    public static void Tube(this IWriter writer, Name location, Grasshopper.Types.Shapes.Tube  tube)
    {
      writer.Number64Array(
        location,
        tube.Plane.OriginX, tube.Plane.OriginY, tube.Plane.OriginZ,
        tube.Plane.XAxis.X, tube.Plane.XAxis.Y, tube.Plane.XAxis.Z,
        tube.Plane.YAxis.X, tube.Plane.YAxis.Y, tube.Plane.YAxis.Z,
        tube.Height,
        tube.Radius1,
        tube.Radius2,
        tube.Wall);
    }

    public static Grasshopper.Types.Shapes.Tube Tube(this IReader reader, Name location)
    {
      double[] a = reader.Number64Array(location);
      if (a.Length != 13)
        throw new StorableException("Tube not stored as an array of 13 doubles.");

      return new Grasshopper.Types.Shapes.Tube(
        new Plane(
          new Point3d(a[0], a[1], a[2]),
          new Vector3d(a[3], a[4], a[5]),
          new Vector3d(a[6], a[7], a[8])),
          a[9],
          a[10],
          a[11],
          a[12]);
    }

    /// <summary>
    /// Same thirteen-value count as Tube but a different layout: plane values followed by the X and
    /// Y intervals. The length check alone cannot tell a tube item from a rectangle item.
    /// </summary>
    public static void Rectangle(this IWriter writer, Name location, Rectangle3d rec)
    {
      writer.Number64Array(
        location,
        rec.Plane.OriginX, rec.Plane.OriginY, rec.Plane.OriginZ,
        rec.Plane.XAxis.X, rec.Plane.XAxis.Y, rec.Plane.XAxis.Z,
        rec.Plane.YAxis.X, rec.Plane.YAxis.Y, rec.Plane.YAxis.Z,
        rec.X.T0, rec.X.T1,
        rec.Y.T0, rec.Y.T1);
    }

    public static Rectangle3d Rectangle(this IReader reader, Name location)
    {
      double[] a = reader.Number64Array(location);
      if (a.Length != 13)
        throw new StorableException("Rectangle not stored as an array of 13 doubles.");

      Plane plane = new Plane(
        new Point3d(a[0], a[1], a[2]),
        new Vector3d(a[3], a[4], a[5]),
        new Vector3d(a[6], a[7], a[8]));
      
      // Slots 9 and 10 are the X interval, and 11 and 12 are the Y interval.
      Interval X = new Interval(a[09], a[10]);
      Interval Y = new Interval(a[11], a[12]);
      return new Rectangle3d(plane, X, Y);
    }

    /// <summary>
    /// Stores only the vertices through Point3dArray, so a polyline shares the flattened coordinate
    /// layout of a point array.
    /// </summary>
    public static void Polyline(this IWriter writer, Name location, Polyline polyline)
    {
      writer.Point3dArray(location, polyline.ToArray());
    }

    public static Polyline Polyline(this IReader reader, Name location)
    {
      // An item written by Point3dArray also reads back as a polyline here, since the layout is
      // the same.
      return new Polyline(reader.Point3dArray(location));
    }

    #endregion

    #region Rhino.Display

    /// <summary>
    /// Writes into a child writer created at the location, so the field names below sit inside that
    /// child and do not clash with sibling items. Front-face values are always written.
    /// </summary>
    public static void Material(this IWriter writer, Name location, DisplayMaterial material)
    {
      writer = writer.CreateWriter(location);
      writer.Number64("Shine", material.Shine);
      writer.Number64("Transparency", material.Transparency);
      writer.GdiColor("Diffuse", material.Diffuse);
      writer.GdiColor("Emission", material.Emission);
      writer.GdiColor("Specular", material.Specular);
      writer.Boolean("TwoSided", material.IsTwoSided);
      // Back-face values are written only for two-sided materials and go under their own keys,
      // distinct from the front-face keys. The TwoSided flag written just above tells the reader
      // whether these keys exist.
      if (material.IsTwoSided)
      {
        writer.Number64("enihS", material.BackShine);
        writer.Number64("ycnerapsnarT", material.BackTransparency);
        writer.GdiColor("esuffiD", material.BackDiffuse);
        writer.GdiColor("noissimE", material.BackEmission);
        writer.GdiColor("ralucepS", material.BackSpecular);
      }
    }

    public static DisplayMaterial Material(this IReader reader, Name location)
    {
      // Switches to the child reader at the location so the field names match those used by the
      // writer.
      reader = reader.FindReader(location);
      DisplayMaterial material = new DisplayMaterial
      {
        Shine = reader.Number64("Shine"),
        Transparency = reader.Number64("Transparency"),
        Diffuse = reader.GdiColor("Diffuse"),
        Emission = reader.GdiColor("Emission"),
        Specular = reader.GdiColor("Specular"),
      };
      // Back values are read only when the stored flag is true, because only then were they
      // written. A one-sided material keeps the back values of a newly constructed
      // DisplayMaterial.
      if (reader.Boolean("TwoSided"))
      {
        material.BackShine = reader.Number64("enihS");
        material.BackTransparency = reader.Number64("ycnerapsnarT");
        material.BackDiffuse = reader.GdiColor("esuffiD");
        material.BackEmission = reader.GdiColor("noissimE");
        material.BackSpecular = reader.GdiColor("ralucepS");
      }
      return material;
    }

    #endregion

    #region Rhino.Runtime

    /// <summary>
    /// Writes nothing when no version produced bytes, leaving the location empty. A null object
    /// throws ArgumentNullException from the helper below before anything is written.
    /// </summary>
    public static void CommonObject(this IWriter writer, Name location, CommonObject co)
    {
      byte[] bytes = CommonObjectToByteArray(co);
      if (bytes != null)
        writer.Integer8Array(location, bytes);
    }

    /// <summary>
    /// If the stored bytes are null or empty, the helper below throws ArgumentNullException. If no
    /// version can decode them, null is returned.
    /// </summary>
    public static CommonObject CommonObject(this IReader reader, Name location)
    {
      byte[] bytes = reader.Integer8Array(location);
      return ByteArrayToCommonObject(bytes);
    }

    /// <summary>
    /// Tries serialization once for each version from ArrayTo(6, ExeVersion + 1), in the order that
    /// call yields them, and returns the first byte array that succeeds. A null result means every
    /// attempt failed.
    /// </summary>
    private static byte[] CommonObjectToByteArray(CommonObject co)
    {
      if (co is null)
        throw new ArgumentNullException(nameof(co));

      foreach (int version in IntegerExtensionMethods.ArrayTo(6, Rhino.RhinoApp.ExeVersion + 1))
      {
        byte[] bytes = CommonObjectToByteArray(co, version);
        if (bytes != null)
          return bytes;
      }
      return null;
    }

    private static byte[] CommonObjectToByteArray(CommonObject co, int rhinoVersion)
    {
      // Any version above the running Rhino's ExeVersion is refused with null before any work is
      // done.
      if (rhinoVersion > Rhino.RhinoApp.ExeVersion)
        return null;

      try
      {
        // The options choose the Rhino version to write and include user data. They reach the
        // object's serialization as the additional state of the StreamingContext.
        SerializationOptions options = new SerializationOptions
        {
          RhinoVersion = rhinoVersion,
          WriteUserData = true
        };
        StreamingContext context = new StreamingContext(StreamingContextStates.All, options);
        using (MemoryStream stream = new MemoryStream())
        {
          BinaryFormatter formatter = new BinaryFormatter(null, context);
          // Any exception from serialization becomes null at the catch below, which lets the
          // caller move on to the next version.
          formatter.Serialize(stream, co);
          return stream.ToArray();
        }
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// Uses the same version list as writing but reversed, so versions are tried in the opposite
    /// order to the one used when writing. The first non-null object is returned.
    /// </summary>
    private static CommonObject ByteArrayToCommonObject(byte[] bytes)
    {
      if (ArrayEx.IsNullOrEmpty(bytes))
        throw new ArgumentNullException(nameof(bytes));

      int[] versions = IntegerExtensionMethods.ArrayTo(6, Rhino.RhinoApp.ExeVersion + 1);
      Array.Reverse(versions);
      foreach (int version in versions)
      {
        CommonObject co = ByteArrayToCommonObject(bytes, version);
        if (!(co is null))
          return co;
      }
      return null;
    }

    private static CommonObject ByteArrayToCommonObject(byte[] bytes, int rhinoVersion)
    {
      // Same version ceiling as the writing overload, so versions above ExeVersion return null
      // without reading.
      if (rhinoVersion > Rhino.RhinoApp.ExeVersion)
        return null;

      try
      {
        SerializationOptions options = new SerializationOptions
        {
          RhinoVersion = rhinoVersion,
          WriteUserData = true
        };
        StreamingContext context = new StreamingContext(StreamingContextStates.All, options);
        using (MemoryStream stream = new MemoryStream(bytes))
        {
          BinaryFormatter formatter = new BinaryFormatter(null, context);
          // The binder limits the types the stream may name to those CommonObjectBinder accepts.
          formatter.Binder = new CommonObjectBinder();
          // The as cast turns a root object of another type into null. The catch turns any
          // failure, including a binder rejection, into null, so the caller tries the next
          // version.
          return formatter.Deserialize(stream) as CommonObject;
        }
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// Resolves type names only inside the assembly that defines CommonObject and ignores the
    /// assembly name recorded in the stream.
    /// </summary>
    private sealed class CommonObjectBinder : SerializationBinder
    {
      public override Type BindToType(string assemblyName, string typeName)
      {
        // Passing false makes GetType return null instead of throwing when the name is not found
        // in that assembly.
        Type type = typeof(CommonObject).Assembly.GetType(typeName, false);
        // An unknown name and a type not derived from CommonObject both throw
        // SerializationException. That ends this deserialization attempt, and the caller's catch
        // turns it into null.
        if (type == null || !typeof(CommonObject).IsAssignableFrom(type))
          throw new SerializationException("Type not permitted in stored geometry: " + typeName);
        return type;
      }
    }

    #endregion
  }
}

using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Geometry.SpatialTree;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Runtime;

namespace Grasshopper2.Extensions
{
  /// <summary>
  /// Provides IO extension methods for <see cref="IWriter"/> and <see cref="IReader"/>.
  /// Suitable for RhinoCommon or Eto types.
  /// </summary>
  public static class IoExtensionMethods
  {
    /// <summary>
    /// Encodes a system <see cref="System.Drawing.Color"/> to this storage node.
    /// </summary>
    public static void GdiColor(this IWriter writer, Name location, System.Drawing.Color colour)
    {
      // ToArgb packs alpha, red, green and blue into a single 32-bit integer. A named colour comes
      // back from FromArgb with the same ARGB value but not as a named colour.
      writer.Integer32(location, colour.ToArgb());
    }

    /// <summary>
    /// Decodes a system <see cref="System.Drawing.Color"/> from this storage node.
    /// </summary>
    public static System.Drawing.Color GdiColor(this IReader reader, Name location)
    {
      var argb = reader.Integer32(location);
      return System.Drawing.Color.FromArgb(argb);
    }

    /// <summary>
    /// Encodes an <see cref="global::Eto.Drawing.Color"/> to this storage node.
    /// </summary>
    public static void EtoColor(this IWriter writer, Name location, global::Eto.Drawing.Color colour)
    {
      // Writing always uses four channels. The reader also accepts one or three values.
      writer.Number32Array(location, [colour.R, colour.G, colour.B, colour.A]);
    }

    /// <summary>
    /// Decodes an <see cref="global::Eto.Drawing.Color"/> from this storage node.
    /// </summary>
    public static global::Eto.Drawing.Color EtoColor(this IReader reader, Name location)
    {
      var fs = reader.Number32Array(location);
      // A single value is read as a grey, and three values as an opaque colour. For example, [0.5]
      // gives (0.5, 0.5, 0.5, 1) and [1, 0, 0] gives opaque red. Any other length throws.
      if (fs.Length == 1)
        return new global::Eto.Drawing.Color(fs[0], fs[0], fs[0], 1f);
      if (fs.Length == 3)
        return new global::Eto.Drawing.Color(fs[0], fs[1], fs[2], 1f);
      if (fs.Length == 4)
        return new global::Eto.Drawing.Color(fs[0], fs[1], fs[2], fs[3]);

      throw new StorableException("Colour not stored as an array of 1, 3, or 4 floats.");
    }

    /// <summary>
    /// Encodes an <see cref="global::Eto.Drawing.Point"/> to this storage node.
    /// </summary>
    public static void EtoPoint(this IWriter writer, Name location, global::Eto.Drawing.Point point)
    {
      writer.Integer32Array(location, [point.X, point.Y]);
    }

    /// <summary>
    /// Decodes an <see cref="global::Eto.Drawing.Point"/> from this storage node.
    /// </summary>
    public static global::Eto.Drawing.Point EtoPoint(this IReader reader, Name location)
    {
      var fs = reader.Integer32Array(location);
      if (fs.Length != 2)
        throw new StorableException("Point not stored as an array of 2 integers.");

      return new global::Eto.Drawing.Point(fs[0], fs[1]);
    }

    /// <summary>
    /// Encodes an <see cref="global::Eto.Drawing.PointF"/> to this storage node.
    /// </summary>
    public static void EtoPointF(this IWriter writer, Name location, global::Eto.Drawing.PointF point)
    {
      writer.Number32Array(location, [point.X, point.Y]);
    }

    /// <summary>
    /// Decodes an <see cref="global::Eto.Drawing.PointF"/> from this storage node.
    /// </summary>
    public static global::Eto.Drawing.PointF EtoPointF(this IReader reader, Name location)
    {
      var fs = reader.Number32Array(location);
      if (fs.Length != 2)
        throw new StorableException("Point not stored as an array of 2 floats.");

      return new global::Eto.Drawing.PointF(fs[0], fs[1]);
    }

    /// <summary>
    /// Encodes an <see cref="global::Eto.Drawing.PointF"/> array to this storage node.
    /// </summary>
    public static void EtoPointFArray(this IWriter writer, Name location, global::Eto.Drawing.PointF[] points)
    {
      // Points are interleaved as X, Y pairs, so the array has twice as many values as there are
      // points. For example, [(1, 2), (3, 4)] becomes [1, 2, 3, 4]. An empty array writes an empty
      // array, and a null array throws when its Length is read.
      var fs = new float[points.Length * 2];
      for (var i = 0; i < points.Length; i++)
      {
        fs[2 * i] = points[i].X;
        fs[2 * i + 1] = points[i].Y;
      }

      writer.Number32Array(location, fs);
    }

    /// <summary>
    /// Decodes an <see cref="global::Eto.Drawing.PointF"/> array from this storage node.
    /// </summary>
    public static global::Eto.Drawing.PointF[] EtoPointFArray(this IReader reader, Name location)
    {
      var fs = reader.Number32Array(location);
      // An odd count cannot be split into pairs. An even count, including zero, gives count / 2
      // points.
      if (fs.Length % 2 != 0)
        throw new StorableException("PointF array must have an even number of values.");

      var points = new global::Eto.Drawing.PointF[fs.Length / 2];
      for (var i = 0; i < points.Length; i++)
        points[i] = new global::Eto.Drawing.PointF(fs[2 * i], fs[2 * i + 1]);

      return points;
    }

    /// <summary>
    /// Encodes an <see cref="global::Eto.Drawing.Size"/> to this storage node.
    /// </summary>
    public static void EtoSize(this IWriter writer, Name location, Size size)
    {
      writer.Integer32Array(location, [size.Width, size.Height]);
    }

    /// <summary>
    /// Decodes an <see cref="global::Eto.Drawing.Size"/> from this storage node.
    /// </summary>
    public static Size EtoSize(this IReader reader, Name location)
    {
      var fs = reader.Integer32Array(location);
      if (fs.Length != 2)
        throw new StorableException("Size not stored as an array of 2 integers.");

      return new Size(fs[0], fs[1]);
    }

    /// <summary>
    /// Encodes an <see cref="global::Eto.Drawing.SizeF"/> to this storage node.
    /// </summary>
    public static void EtoSizeF(this IWriter writer, Name location, SizeF size)
    {
      writer.Number32Array(location, [size.Width, size.Height]);
    }

    /// <summary>
    /// Decodes an <see cref="global::Eto.Drawing.SizeF"/> from this storage node.
    /// </summary>
    public static SizeF EtoSizeF(this IReader reader, Name location)
    {
      var fs = reader.Number32Array(location);
      if (fs.Length != 2)
        throw new StorableException("SizeF not stored as an array of 2 floats.");

      return new SizeF(fs[0], fs[1]);
    }

    /// <summary>
    /// Encodes an <see cref="LineF"/> to this storage node.
    /// </summary>
    public static void EtoLineF(this IWriter writer, Name location, LineF line)
    {
      writer.Number32Array(location, [line.Start.X, line.Start.Y, line.End.X, line.End.Y]);
    }

    /// <summary>
    /// Decodes an <see cref="LineF"/> from this storage node.
    /// </summary>
    public static LineF EtoLineF(this IReader reader, Name location)
    {
      var fs = reader.Number32Array(location);
      if (fs.Length != 4)
        throw new StorableException("LineF not stored as an array of 4 floats.");

      return new LineF(fs[0], fs[1], fs[2], fs[3]);
    }

    /// <summary>
    /// Encodes an <see cref="BezierF"/> to this storage node.
    /// </summary>
    public static void EtoBezierF(this IWriter writer, Name location, BezierF bezier)
    {
      writer.Number32Array(location, [bezier.P0.X, bezier.P0.Y, bezier.P1.X, bezier.P1.Y, bezier.P2.X, bezier.P2.Y, bezier.P3.X, bezier.P3.Y]);
    }

    /// <summary>
    /// Decodes an <see cref="BezierF"/> from this storage node.
    /// </summary>
    public static BezierF EtoBezierF(this IReader reader, Name location)
    {
      var fs = reader.Number32Array(location);
      if (fs.Length != 8)
        throw new StorableException("LineF not stored as an array of 8 floats.");

      return new BezierF(fs[0], fs[1], fs[2], fs[3], fs[4], fs[5], fs[6], fs[7]);
    }

    /// <summary>
    /// Encodes an <see cref="CircleF"/> to this storage node.
    /// </summary>
    public static void EtoCircleF(this IWriter writer, Name location, CircleF circle)
    {
      writer.Number32Array(location, [circle.Centre.X, circle.Centre.Y, circle.Radius]);
    }

    /// <summary>
    /// Decodes an <see cref="CircleF"/> from this storage node.
    /// </summary>
    public static CircleF EtoCircleF(this IReader reader, Name location)
    {
      var fs = reader.Number32Array(location);
      if (fs.Length != 3)
        throw new StorableException("CircleF not stored as an array of 3 floats.");

      return new CircleF(fs[0], fs[1], fs[2]);
    }

    /// <summary>
    /// Encodes an <see cref="ArcF"/> to this storage node.
    /// </summary>
    public static void EtoArcF(this IWriter writer, Name location, ArcF arc)
    {
      // The layout is centre X, centre Y, radius, start, sweep. The reader passes the values to
      // ArcF in this same order.
      writer.Number32Array(location, [arc.Centre.X, arc.Centre.Y, arc.Radius, arc.Start, arc.Sweep]);
    }

    /// <summary>
    /// Decodes an <see cref="ArcF"/> from this storage node.
    /// </summary>
    public static ArcF EtoArcF(this IReader reader, Name location)
    {
      var fs = reader.Number32Array(location);
      if (fs.Length != 5)
        throw new StorableException("CircleF not stored as an array of 5 floats.");

      return new ArcF(fs[0], fs[1], fs[2], fs[3], fs[4]);
    }

    /// <summary>
    /// Encodes an <see cref="EllipseF"/> to this storage node.
    /// </summary>
    public static void EtoEllipseF(this IWriter writer, Name location, EllipseF ellipse)
    {
      // The layout is centre X, centre Y, radius X, radius Y, angle.
      writer.Number32Array(location, [ellipse.Centre.X, ellipse.Centre.Y, ellipse.RadiusX, ellipse.RadiusY, ellipse.Angle]);
    }

    /// <summary>
    /// Decodes an <see cref="EllipseF"/> from this storage node.
    /// </summary>
    public static EllipseF EtoEllipseF(this IReader reader, Name location)
    {
      var fs = reader.Number32Array(location);
      if (fs.Length != 5)
        throw new StorableException("EllipseF not stored as an array of 5 floats.");

      return new EllipseF(new global::Eto.Drawing.PointF(fs[0], fs[1]), fs[2], fs[3], fs[4]);
    }

    /// <summary>
    /// Encodes an <see cref="Rectangle"/> to this storage node.
    /// </summary>
    public static void EtoRectangle(this IWriter writer, Name location, Rectangle rectangle)
    {
      // Width and height are stored, not right and bottom. For example, a rectangle at (10, 20) of
      // size 30 by 40 is stored as [10, 20, 30, 40].
      writer.Integer32Array(location, [rectangle.Left, rectangle.Top, rectangle.Width, rectangle.Height]);
    }

    /// <summary>
    /// Decodes an <see cref="Rectangle"/> from this storage node.
    /// </summary>
    public static Rectangle EtoRectangle(this IReader reader, Name location)
    {
      var fs = reader.Integer32Array(location);
      if (fs.Length != 4)
        throw new StorableException("Rectangle not stored as an array of 4 integers.");

      return new Rectangle(fs[0], fs[1], fs[2], fs[3]);
    }

    /// <summary>
    /// Encodes an <see cref="RectangleF"/> to this storage node.
    /// </summary>
    public static void EtoRectangleF(this IWriter writer, Name location, RectangleF rectangle)
    {
      writer.Number32Array(location, [rectangle.Left, rectangle.Top, rectangle.Width, rectangle.Height]);
    }

    /// <summary>
    /// Decodes an <see cref="RectangleF"/> from this storage node.
    /// </summary>
    public static RectangleF EtoRectangleF(this IReader reader, Name location)
    {
      var fs = reader.Number32Array(location);
      if (fs.Length != 4)
        throw new StorableException("RectangleF not stored as an array of 4 floats.");

      return new RectangleF(fs[0], fs[1], fs[2], fs[3]);
    }

    /// <summary>
    /// Encodes an <see cref="RotationF"/> to this storage node.
    /// </summary>
    public static void EtoRotation(this IWriter writer, Name location, RotationF rotation)
    {
      writer.Number32Array(location, [rotation.Horizontal, rotation.Vertical]);
    }

    /// <summary>
    /// Decodes an <see cref="RotationF"/> from this storage node.
    /// </summary>
    public static RotationF EtoRotation(this IReader reader, Name location)
    {
      var fs = reader.Number32Array(location);
      if (fs.Length != 2)
        throw new StorableException("Rotation not stored as an array of 2 floats.");

      return new RotationF(fs[0], fs[1]);
    }

    /// <summary>
    /// Encodes an <see cref="FrameF"/> to this storage node.
    /// </summary>
    public static void EtoFrameF(this IWriter writer, Name location, FrameF frame)
    {
      var x = frame.Boundary.X;
      var y = frame.Boundary.Y;
      var w = frame.Boundary.Width;
      var h = frame.Boundary.Height;

      var xMin = frame.X.Min;
      var xMax = frame.X.Max;
      var yMin = frame.Y.Min;
      var yMax = frame.Y.Max;
      // The boundary is stored as doubles alongside the axis ranges so the whole frame fits in one
      // 8-element array. The order is x, y, w, h, then xMin, xMax, yMin, yMax.
      writer.Number64Array(location, [x, y, w, h, xMin, xMax, yMin, yMax]);
    }

    /// <summary>
    /// Decodes an <see cref="FrameF"/> from this storage node.
    /// </summary>
    public static FrameF EtoFrameF(this IReader reader, Name location)
    {
      var fs = reader.Number64Array(location);
      if (fs.Length != 8)
        throw new StorableException("FrameF not stored as an array of 8 doubles.");

      // Only the boundary is cast back to float. The four range values are passed on as doubles.
      var boundary = new RectangleF((float)fs[0], (float)fs[1], (float)fs[2], (float)fs[3]);
      return new FrameF(boundary, fs[4], fs[5], fs[6], fs[7]);
    }

    /// <summary>
    /// Encodes a <see cref="Bitmap"/> to this storage node.
    /// If <paramref name="bitmap"/> is <c>null</c>, no data is written
    /// (null bitmaps are not representable in the writer).
    /// </summary>
    public static void EtoBitmap(this IWriter writer, Name location, Bitmap bitmap)
    {
      // Writing nothing for a null bitmap pairs with the HasItem check in the reader, so a null
      // round-trips as null.
      if (bitmap is null)
        return;

      // The bitmap is stored as PNG-encoded bytes, and the reader hands those bytes straight back
      // to the Bitmap constructor.
      var bytes = bitmap.ToByteArray(ImageFormat.Png);
      writer.Integer8Array(location, bytes);
    }

    /// <summary>
    /// Decodes a <see cref="Bitmap"/> from this storage node.
    /// Returns <c>null</c> if <paramref name="location"/> is not present.
    /// </summary>
    public static Bitmap? EtoBitmap(this IReader reader, Name location)
    {
      if (!reader.HasItem(location))
        return null;

      var bytes = reader.Integer8Array(location);
      return new Bitmap(bytes);
    }

    /// <summary>
    /// Encodes a <see cref="Nomen"/> to this storage node.
    /// If <paramref name="nomen"/> is <c>null</c>, an empty nomen is written instead.
    /// </summary>
    public static void Nomen(this IWriter writer, Name location, Nomen? nomen)
    {
      // A null nomen is written as an empty Nomen rather than skipped. Reading it back yields that
      // empty Nomen, not null.
      if (nomen is null)
        nomen = new Nomen(String.Empty, String.Empty, null, null, 0, Rank.Normal, null);

      writer.Storable(location, nomen);
    }

    /// <summary>
    /// Decodes a <see cref="Nomen"/> from this storage node.
    /// </summary>
    public static Nomen? Nomen(this IReader reader, Name location)
    {
      return reader.Storable<Nomen>(location);
    }

    /// <summary>
    /// Encodes a <see cref="Function"/> to this storage node.
    /// If <paramref name="function"/> is <c>null</c>, no data is written.
    /// </summary>
    public static void Function(this IWriter writer, Name location, Function? function)
    {
      // A null function leaves the location empty. What the reader then returns is up to
      // IReader.Storable.
      if (function is not null)
        writer.Storable(location, function);
    }

    /// <summary>
    /// Decodes a <see cref="Function"/> from this storage node.
    /// </summary>
    public static Function? Function(this IReader reader, Name location)
    {
      return reader.Storable<Function>(location);
    }

    /// <summary>
    /// Encodes a <see cref="Locus"/> to this storage node, using either two
    /// or three values depending on whether <see cref="Locus.Z"/> is zero.
    /// </summary>
    public static void SpatialVector(this IWriter writer, Name location, Locus vector)
    {
      // Z is compared with exact equality, so only an exact zero takes the short form. Negative
      // zero also compares equal and comes back as positive zero, and NaN always takes the long
      // form. For example, (1, 2, 0) is stored as [1, 2] and (1, 2, 3) as [1, 2, 3].
      if (vector.Z == 0.0)
        writer.Number64Array(location, [vector.X, vector.Y]);
      else
        writer.Number64Array(location, [vector.X, vector.Y, vector.Z]);
    }

    /// <summary>
    /// Decodes a <see cref="Locus"/> from this storage node. Accepts both
    /// 2D (<c>Z</c> defaults to zero) and 3D encodings.
    /// </summary>
    public static Locus SpatialVector(this IReader reader, Name location)
    {
      var fs = reader.Number64Array(location);
      // The two-value form is the short encoding written above. Z is restored as 0.0.
      if (fs.Length == 2)
        return new Locus(fs[0], fs[1], 0.0);
      if (fs.Length == 3)
        return new Locus(fs[0], fs[1], fs[2]);

      throw new StorableException("SpatialVector not stored as an array of 2 or 3 doubles.");
    }

    /// <summary>
    /// Encodes an array of <see cref="Locus"/> values to this storage node.
    /// </summary>
    public static void SpatialVectorArray(this IWriter writer, Name location, Locus[] vector)
    {
      writer.Number64Array(location, vector.ToCoordinateArray());
    }

    /// <summary>
    /// Decodes an array of <see cref="Locus"/> values from this storage node.
    /// </summary>
    public static Locus[] SpatialVectorArray(this IReader reader, Name location)
    {
      var fs = reader.Number64Array(location);
      return fs.ToSpatialVectorArray();
    }

    /// <summary>
    /// Encodes an <see cref="Interval"/> to this storage node, using two
    /// doubles holding <c>T0</c> and <c>T1</c>.
    /// </summary>
    public static void Interval(this IWriter writer, Name location, Interval interval)
    {
      writer.Number64Array(location, [interval.T0, interval.T1]);
    }

    /// <summary>
    /// Decodes an <see cref="Interval"/> from this storage node.
    /// </summary>
    public static Interval Interval(this IReader reader, Name location)
    {
      var fs = reader.Number64Array(location);
      if (fs.Length != 2)
        throw new StorableException("Interval not stored as an array of 2 doubles.");

      return new Interval(fs[0], fs[1]);
    }

    /// <summary>
    /// Encodes an <see cref="Angle"/> to this storage node.
    /// </summary>
    public static void Angle(this IWriter writer, Name location, Angle angle)
    {
      // The angle kind is stored as a double in the first slot and the value in the second. For
      // example, a kind whose integer value is 1 and a value of 0.5 are stored as [1.0, 0.5].
      writer.Number64Array(location, [(int) angle.Kind, angle.AngleValue]);
    }

    /// <summary>
    /// Decodes an <see cref="Angle"/> from this storage node.
    /// </summary>
    public static Angle Angle(this IReader reader, Name location)
    {
      var fs = reader.Number64Array(location);
      if (fs.Length != 2)
        throw new StorableException("Angle not stored as an array of 2 doubles.");

      // The slots are read in reverse order for the constructor. The kind goes back through int
      // before the enum cast, so a stored fraction is truncated toward zero.
      return new Angle(fs[1], (AngleKind) (int) fs[0]);
    }

    /// <summary>
    /// Encodes a <see cref="Point2d"/> to this storage node.
    /// </summary>
    public static void Point2d(this IWriter writer, Name location, Point2d point)
    {
      writer.Number64Array(location, [point.X, point.Y]);
    }

    /// <summary>
    /// Decodes a <see cref="Point2d"/> from this storage node.
    /// </summary>
    public static Point2d Point2d(this IReader reader, Name location)
    {
      var fs = reader.Number64Array(location);
      if (fs.Length != 2)
        throw new StorableException("Point2d not stored as an array of 2 doubles.");

      return new Point2d(fs[0], fs[1]);
    }

    /// <summary>
    /// Encodes an array of <see cref="Point2d"/> to this storage node.
    /// </summary>
    public static void Point2dArray(this IWriter writer, Name location, Point2d[] points)
    {
      writer.Number64Array(location, points.ToCoordinateArray());
    }

    /// <summary>
    /// Decodes an array of <see cref="Point2d"/> from this storage node.
    /// </summary>
    public static Point2d[] Point2dArray(this IReader reader, Name location)
    {
      var fs = reader.Number64Array(location);
      return fs.ToPoint2dArray();
    }

    /// <summary>
    /// Encodes a <see cref="Point3d"/> to this storage node, using three doubles.
    /// </summary>
    public static void Point3d(this IWriter writer, Name location, Point3d point)
    {
      writer.Number64Array(location, [point.X, point.Y, point.Z]);
    }

    /// <summary>
    /// Decodes a <see cref="Point3d"/> from this storage node.
    /// </summary>
    public static Point3d Point3d(this IReader reader, Name location)
    {
      var fs = reader.Number64Array(location);
      if (fs.Length != 3)
        throw new StorableException("Point3d not stored as an array of 3 doubles.");

      return new Point3d(fs[0], fs[1], fs[2]);
    }

    /// <summary>
    /// Encodes an array of <see cref="Point3d"/> to this storage node.
    /// </summary>
    public static void Point3dArray(this IWriter writer, Name location, Point3d[] points)
    {
      writer.Number64Array(location, points.ToCoordinateArray());
    }

    /// <summary>
    /// Decodes an array of <see cref="Point3d"/> from this storage node.
    /// </summary>
    public static Point3d[] Point3dArray(this IReader reader, Name location)
    {
      var fs = reader.Number64Array(location);
      return fs.ToPoint3dArray();
    }

    /// <summary>
    /// Encodes a <see cref="Vector2d"/> to this storage node, using two doubles.
    /// </summary>
    public static void Vector2d(this IWriter writer, Name location, Vector2d vector)
    {
      writer.Number64Array(location, [vector.X, vector.Y]);
    }

    /// <summary>
    /// Decodes a <see cref="Vector2d"/> from this storage node.
    /// </summary>
    public static Vector2d Vector2d(this IReader reader, Name location)
    {
      var fs = reader.Number64Array(location);
      if (fs.Length != 2)
        throw new StorableException("Vector2d not stored as an array of 2 doubles.");

      return new Vector2d(fs[0], fs[1]);
    }

    /// <summary>
    /// Encodes a <see cref="Vector3d"/> to this storage node, using three doubles.
    /// </summary>
    public static void Vector3d(this IWriter writer, Name location, Vector3d vector)
    {
      writer.Number64Array(location, [vector.X, vector.Y, vector.Z]);
    }

    /// <summary>
    /// Decodes a <see cref="Vector3d"/> from this storage node.
    /// </summary>
    public static Vector3d Vector3d(this IReader reader, Name location)
    {
      var fs = reader.Number64Array(location);
      if (fs.Length != 3)
        throw new StorableException("Vector3d not stored as an array of 3 doubles.");

      return new Vector3d(fs[0], fs[1], fs[2]);
    }

    /// <summary>
    /// Encodes an array of <see cref="Vector3d"/> to this storage node.
    /// </summary>
    public static void Vector3dArray(this IWriter writer, Name location, Vector3d[] vectors)
    {
      writer.Number64Array(location, vectors.ToCoordinateArray());
    }

    /// <summary>
    /// Decodes an array of <see cref="Vector3d"/> from this storage node.
    /// </summary>
    public static Vector3d[] Vector3dArray(this IReader reader, Name location)
    {
      var fs = reader.Number64Array(location);
      return fs.ToVector3dArray();
    }

    /// <summary>
    /// Encodes a <see cref="Plane"/> as a 9-double array (origin + X + Y axes).
    /// </summary>
    public static void Plane(this IWriter writer, Name location, Plane plane)
    {
      writer.Number64Array(location, [plane.OriginX, plane.OriginY, plane.OriginZ, plane.XAxis.X, plane.XAxis.Y, plane.XAxis.Z, plane.YAxis.X, plane.YAxis.Y, plane.YAxis.Z]);
    }

    /// <summary>
    /// Decodes a <see cref="Plane"/> from this storage node.
    /// </summary>
    public static Plane Plane(this IReader reader, Name location)
    {
      var fs = reader.Number64Array(location);
      if (fs.Length != 9)
        throw new StorableException("Plane not stored as an array of 9 doubles.");

      var o = new Point3d(fs[0], fs[1], fs[2]);
      var x = new Vector3d(fs[3], fs[4], fs[5]);
      var y = new Vector3d(fs[6], fs[7], fs[8]);
      return new Plane(o, x, y);
    }

    /// <summary>
    /// Encodes a <see cref="Line"/> as a 6-double array (two endpoints).
    /// </summary>
    public static void Line(this IWriter writer, Name location, Line line)
    {
      writer.Number64Array(location, [line.FromX, line.FromY, line.FromZ, line.ToX, line.ToY, line.ToZ]);
    }

    /// <summary>
    /// Decodes a <see cref="Line"/> from this storage node.
    /// </summary>
    public static Line Line(this IReader reader, Name location)
    {
      var fs = reader.Number64Array(location);
      if (fs.Length != 6)
        throw new StorableException("Line not stored as an array of 6 doubles.");

      return new Line(fs[0], fs[1], fs[2], fs[3], fs[4], fs[5]);
    }

    /// <summary>
    /// Encodes a <see cref="Circle"/> as a 10-double array (plane + radius).
    /// </summary>
    public static void Circle(this IWriter writer, Name location, Circle circle)
    {
      // The circle is stored as centre, plane X axis, plane Y axis and radius. The reader rebuilds
      // the plane with the centre as its origin.
      writer.Number64Array(location, [circle.Center.X, circle.Center.Y, circle.Center.Z, circle.Plane.XAxis.X, circle.Plane.XAxis.Y, circle.Plane.XAxis.Z, circle.Plane.YAxis.X, circle.Plane.YAxis.Y, circle.Plane.YAxis.Z, circle.Radius]);
    }

    /// <summary>
    /// Decodes a <see cref="Circle"/> from this storage node.
    /// </summary>
    public static Circle Circle(this IReader reader, Name location)
    {
      var fs = reader.Number64Array(location);
      if (fs.Length != 10)
        throw new StorableException("Circle not stored as an array of 10 doubles.");

      var p = new Plane(new Point3d(fs[0], fs[1], fs[2]), new Vector3d(fs[3], fs[4], fs[5]), new Vector3d(fs[6], fs[7], fs[8]));
      return new Circle(p, fs[9]);
    }

    /// <summary>
    /// Encodes an <see cref="Arc"/> as a 12-double array (circle + angle domain).
    /// </summary>
    public static void Arc(this IWriter writer, Name location, Arc arc)
    {
      // The first ten values match the Circle layout. The angle domain follows as T0, T1 in slots
      // 10 and 11.
      writer.Number64Array(location, [arc.Center.X, arc.Center.Y, arc.Center.Z, arc.Plane.XAxis.X, arc.Plane.XAxis.Y, arc.Plane.XAxis.Z, arc.Plane.YAxis.X, arc.Plane.YAxis.Y, arc.Plane.YAxis.Z, arc.Radius, arc.AngleDomain.T0, arc.AngleDomain.T1]);
    }

    /// <summary>
    /// Decodes an <see cref="Arc"/> from this storage node.
    /// </summary>
    public static Arc Arc(this IReader reader, Name location)
    {
      var fs = reader.Number64Array(location);
      if (fs.Length != 12)
        throw new StorableException("Arc not stored as an array of 12 doubles.");

      var p = new Plane(new Point3d(fs[0], fs[1], fs[2]), new Vector3d(fs[3], fs[4], fs[5]), new Vector3d(fs[6], fs[7], fs[8]));
      var a = new Interval(fs[10], fs[11]);
      return new Arc(new Circle(p, fs[9]), a);
    }

    /// <summary>
    /// Encodes a <see cref="Transform"/> as a 16-double array (4x4 row-major).
    /// </summary>
    public static void Transform(this IWriter writer, Name location, Transform transform)
    {
      // The matrix is stored row by row, M00 to M33. The reader assigns the sixteen values in the
      // same order.
      writer.Number64Array(location, [transform.M00, transform.M01, transform.M02, transform.M03, transform.M10, transform.M11, transform.M12, transform.M13, transform.M20, transform.M21, transform.M22, transform.M23, transform.M30, transform.M31, transform.M32, transform.M33]);
    }

    /// <summary>
    /// Decodes a <see cref="Transform"/> from this storage node.
    /// </summary>
    public static Transform Transform(this IReader reader, Name location)
    {
      var fs = reader.Number64Array(location);
      if (fs.Length != 16)
        throw new StorableException("Transform not stored as an array of 16 doubles.");

      // Every matrix entry is set explicitly from the array, so nothing depends on the default
      // values of a new Transform.
      return new Transform
      {
        M00 = fs[0],
        M01 = fs[1],
        M02 = fs[2],
        M03 = fs[3],
        M10 = fs[4],
        M11 = fs[5],
        M12 = fs[6],
        M13 = fs[7],
        M20 = fs[8],
        M21 = fs[9],
        M22 = fs[10],
        M23 = fs[11],
        M30 = fs[12],
        M31 = fs[13],
        M32 = fs[14],
        M33 = fs[15]
      };
    }

    /// <summary>
    /// Encodes a <see cref="BoundingBox"/> as a 6-double array (Min + Max).
    /// </summary>
    public static void BoundingBox(this IWriter writer, Name location, BoundingBox box)
    {
      writer.Number64Array(location, [box.Min.X, box.Min.Y, box.Min.Z, box.Max.X, box.Max.Y, box.Max.Z]);
    }

    /// <summary>
    /// Decodes a <see cref="BoundingBox"/> from this storage node.
    /// </summary>
    public static BoundingBox BoundingBox(this IReader reader, Name location)
    {
      var fs = reader.Number64Array(location);
      if (fs.Length != 6)
        throw new StorableException("BoundingBox not stored as an array of 6 doubles.");

      return new BoundingBox(fs[0], fs[1], fs[2], fs[3], fs[4], fs[5]);
    }

    /// <summary>
    /// Encodes a <see cref="Box"/> as a 15-double array (plane + X/Y/Z intervals).
    /// </summary>
    public static void Box(this IWriter writer, Name location, Box box)
    {
      // The layout is plane origin, X axis, Y axis, then the X, Y and Z intervals as T0, T1 pairs.
      // The intervals are stored exactly as given.
      writer.Number64Array(location, [box.Plane.OriginX, box.Plane.OriginY, box.Plane.OriginZ, box.Plane.XAxis.X, box.Plane.XAxis.Y, box.Plane.XAxis.Z, box.Plane.YAxis.X, box.Plane.YAxis.Y, box.Plane.YAxis.Z, box.X.T0, box.X.T1, box.Y.T0, box.Y.T1, box.Z.T0, box.Z.T1]);
    }

    /// <summary>
    /// Decodes a <see cref="Box"/> from this storage node. The decoded box
    /// is normalised so that its intervals are increasing.
    /// </summary>
    public static Box Box(this IReader reader, Name location)
    {
      var fs = reader.Number64Array(location);
      if (fs.Length != 15)
        throw new StorableException("Box not stored as an array of 15 doubles.");

      var p = new Plane(new Point3d(fs[0], fs[1], fs[2]), new Vector3d(fs[3], fs[4], fs[5]), new Vector3d(fs[6], fs[7], fs[8]));
      var x = new Interval(fs[9], fs[10]);
      var y = new Interval(fs[11], fs[12]);
      var z = new Interval(fs[13], fs[14]);
      // Normalisation happens only on read. A box whose intervals were written decreasing reads
      // back with increasing intervals.
      return new Box(p, x, y, z).MakeIncreasing();
    }

    /// <summary>
    /// Encodes a <see cref="Sphere"/> as a 10-double array
    /// (equatorial plane + radius).
    /// </summary>
    public static void Sphere(this IWriter writer, Name location, Sphere sphere)
    {
      writer.Number64Array(location, [sphere.EquatorialPlane.OriginX, sphere.EquatorialPlane.OriginY, sphere.EquatorialPlane.OriginZ, sphere.EquatorialPlane.XAxis.X, sphere.EquatorialPlane.XAxis.Y, sphere.EquatorialPlane.XAxis.Z, sphere.EquatorialPlane.YAxis.X, sphere.EquatorialPlane.YAxis.Y, sphere.EquatorialPlane.YAxis.Z, sphere.Radius]);
    }

    /// <summary>
    /// Decodes a <see cref="Sphere"/> from this storage node.
    /// </summary>
    public static Sphere Sphere(this IReader reader, Name location)
    {
      var fs = reader.Number64Array(location);
      if (fs.Length != 10)
        throw new StorableException("Sphere not stored as an array of 10 doubles.");

      var p = new Plane(new Point3d(fs[0], fs[1], fs[2]), new Vector3d(fs[3], fs[4], fs[5]), new Vector3d(fs[6], fs[7], fs[8]));
      return new Sphere(p, fs[9]);
    }

    /// <summary>
    /// Encodes a <see cref="Tube"/> as a 13-double array.
    /// </summary>
    public static void Tube(this IWriter writer, Name location, Tube tube)
    {
      // The layout is plane origin, X axis and Y axis, followed by height, the two radii and the
      // wall value, in that order.
      writer.Number64Array(location, [tube.Plane.OriginX, tube.Plane.OriginY, tube.Plane.OriginZ, tube.Plane.XAxis.X, tube.Plane.XAxis.Y, tube.Plane.XAxis.Z, tube.Plane.YAxis.X, tube.Plane.YAxis.Y, tube.Plane.YAxis.Z, tube.Height, tube.Radius1, tube.Radius2, tube.Wall]);
    }

    /// <summary>
    /// Decodes a <see cref="Tube"/> from this storage node.
    /// </summary>
    public static Tube Tube(this IReader reader, Name location)
    {
      var fs = reader.Number64Array(location);
      if (fs.Length != 13)
        throw new StorableException("Tube not stored as an array of 13 doubles.");

      return new Tube(new Plane(new Point3d(fs[0], fs[1], fs[2]), new Vector3d(fs[3], fs[4], fs[5]), new Vector3d(fs[6], fs[7], fs[8])), fs[9], fs[10], fs[11], fs[12]);
    }

    /// <summary>
    /// Encodes a <see cref="Rectangle3d"/> as a 13-double array
    /// (plane + X/Y intervals).
    /// </summary>
    public static void Rectangle(this IWriter writer, Name location, Rectangle3d rec)
    {
      writer.Number64Array(location, [rec.Plane.OriginX, rec.Plane.OriginY, rec.Plane.OriginZ, rec.Plane.XAxis.X, rec.Plane.XAxis.Y, rec.Plane.XAxis.Z, rec.Plane.YAxis.X, rec.Plane.YAxis.Y, rec.Plane.YAxis.Z, rec.X.T0, rec.X.T1, rec.Y.T0, rec.Y.T1]);
    }

    /// <summary>
    /// Decodes a <see cref="Rectangle3d"/> from this storage node.
    /// </summary>
    public static Rectangle3d Rectangle(this IReader reader, Name location)
    {
      var fs = reader.Number64Array(location);
      if (fs.Length != 13)
        throw new StorableException("Rectangle not stored as an array of 13 doubles.");

      var p = new Plane(new Point3d(fs[0], fs[1], fs[2]), new Vector3d(fs[3], fs[4], fs[5]), new Vector3d(fs[6], fs[7], fs[8]));
      var x = new Interval(fs[9], fs[10]);
      var y = new Interval(fs[11], fs[12]);

      // Unlike Box, the decoded rectangle is not normalised, so its intervals keep the direction
      // they were written with.
      return new Rectangle3d(p, x, y);
    }

    /// <summary>
    /// Encodes a <see cref="Polyline"/> to this storage node, using
    /// <see cref="Point3dArray(IWriter, Name, Point3d[])"/> for the vertices.
    /// </summary>
    public static void Polyline(this IWriter writer, Name location, Polyline polyline)
    {
      // Vertices use the same flat layout as Point3dArray, so a polyline node can also be read
      // back as a plain point array.
      writer.Point3dArray(location, polyline.ToArray());
    }

    /// <summary>
    /// Decodes a <see cref="Polyline"/> from this storage node.
    /// </summary>
    public static Polyline? Polyline(this IReader reader, Name location)
    {
      var pts = Point3dArray(reader, location);
      // The shown code always builds a Polyline here, so the result is not null despite the
      // nullable return type.
      return new Polyline(pts);
    }

    /// <summary>
    /// Encodes a <see cref="DisplayMaterial"/> (including its two-sided
    /// settings when applicable) beneath the given location.
    /// </summary>
    public static void Material(this IWriter writer, Name location, DisplayMaterial material)
    {
      // All material values live in a child node, so the keys below cannot collide with siblings
      // at the parent level. Material(IReader, ...) must open the same child with FindReader.
      writer = writer.CreateWriter(location);

      // DisplayMaterial is a sealed class that doesn't implement IStorable, so it's not worth reimplementing IStorable with Read and Write methods for this.
      writer.Number64("Shine", material.Shine);
      writer.Number64("Transparency", material.Transparency);
      writer.GdiColor("Diffuse", material.Diffuse);
      writer.GdiColor("Emission", material.Emission);
      writer.GdiColor("Specular", material.Specular);

      // TwoSided is written before the back-face values because the reader uses it to decide
      // whether to look for them at all.
      writer.Boolean("TwoSided", material.IsTwoSided);
      if (material.IsTwoSided)
      {
        // Back-face values use their own keys, distinct from the front-face keys. Both sets can
        // therefore coexist in the one child node. The reader must use exactly the same strings.
        writer.Number64("enihS", material.BackShine);
        writer.Number64("ycnerapsnarT", material.BackTransparency);
        writer.GdiColor("esuffiD", material.BackDiffuse);
        writer.GdiColor("noissimE", material.BackEmission);
        writer.GdiColor("ralucepS", material.BackSpecular);
      }
    }

    /// <summary>
    /// Decodes a <see cref="DisplayMaterial"/> from this storage node
    /// (including its two-sided settings when applicable).
    /// </summary>
    public static DisplayMaterial Material(this IReader reader, Name location)
    {
      reader = reader.FindReader(location);

      var material = new DisplayMaterial
      {
        Shine = reader.Number64("Shine"),
        Transparency = reader.Number64("Transparency"),
        Diffuse = reader.GdiColor("Diffuse"),
        Emission = reader.GdiColor("Emission"),
        Specular = reader.GdiColor("Specular")
      };

      // When TwoSided is false the back-face keys are never read, so the back properties keep
      // whatever a new DisplayMaterial starts with.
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

    /// <summary>
    /// Encodes a Rhino <see cref="CommonObject"/> (geometry, guid, etc.)
    /// into this storage node. Serialized to a byte array and encoded as an
    /// <see cref="IWriter.Integer8Array"/>.
    /// </summary>
    public static void CommonObject(this IWriter writer, Name location, CommonObject co)
    {
      // If every version fails, nothing is written, so a later read of this location finds no
      // item.
      byte[]? bytes = CommonObjectToByteArray(co);
      if (bytes is not null)
        writer.Integer8Array(location, bytes);
    }

    /// <summary>
    /// Decodes a Rhino <see cref="CommonObject"/> from this storage node.
    /// </summary>
    public static CommonObject? CommonObject(this IReader reader, Name location)
    {
      // The bytes are passed on unchecked. Emptiness and format are dealt with in
      // ByteArrayToCommonObject.
      byte[] bytes = reader.Integer8Array(location);
      return ByteArrayToCommonObject(bytes);
    }

    private static byte[]? CommonObjectToByteArray(CommonObject co)
    {
      if (co is null)
        throw new ArgumentNullException(nameof(co));

      // Candidate versions are tried in the order ArrayTo yields them, starting from 9. Math.Max
      // keeps the upper argument at least 10 even if the running version reports lower. The
      // overload rejects any version above RhinoApp.ExeVersion, so the first version that
      // serializes without throwing decides the stored format.
      foreach (int version in 9.ArrayTo(Math.Max(9, RhinoApp.ExeVersion) + 1))
      {
        byte[]? array = CommonObjectToByteArray(co, version);
        if (array is not null)
          return array;
      }

      // A null here means no version worked. CommonObject(IWriter, ...) then writes nothing at
      // this location.
      return null;
    }

    private static byte[]? CommonObjectToByteArray(CommonObject co, int rhinoVersion)
    {
      // Asking RhinoCommon for a format newer than the running executable is skipped outright,
      // without attempting serialization.
      if (rhinoVersion > RhinoApp.ExeVersion)
        return null;

      try
      {
        var so = new Rhino.FileIO.SerializationOptions
        {
          RhinoVersion = rhinoVersion,
          WriteUserData = true
        };
        // The SerializationOptions travel in the StreamingContext, which is how RhinoCommon picks
        // the target file version and whether user data is included. The context must be handed to
        // the formatter before Serialize.
        var sc = new StreamingContext(StreamingContextStates.All, so);

        using var mem = new MemoryStream();
        var formatter = new BinaryFormatter(null, sc);

        formatter.Serialize(mem, co);
        // ToArray copies the bytes out before the using declaration disposes the stream at the end
        // of the scope.
        return mem.ToArray();
      }
      catch
      {
        return null;
      }
    }

    private static CommonObject? ByteArrayToCommonObject(byte[] bytes)
    {
      // An empty payload is rejected here, before any formatter is built. An absent or empty item
      // therefore surfaces as ArgumentNullException, not as a null CommonObject.
      if (bytes.IsNullOrEmpty())
        throw new ArgumentNullException(nameof(bytes));

      // The candidate versions are reversed, so the reader tries them in the opposite order to the
      // writer's loop. The first version that yields an object wins. If none does, null is
      // returned rather than an exception.
      int[] versions = 6.ArrayTo(RhinoApp.ExeVersion + 1);
      Array.Reverse(versions);

      foreach (int version in versions)
      {
        var co = ByteArrayToCommonObject(bytes, version);
        if (co is not null)
          return co;
      }

      return null;
    }

    private static CommonObject? ByteArrayToCommonObject(byte[] bytes, int rhinoVersion)
    {
      if (rhinoVersion > RhinoApp.ExeVersion)
        return null;

      try
      {
        var so = new Rhino.FileIO.SerializationOptions
        {
          RhinoVersion = rhinoVersion,
          WriteUserData = true
        };
        var sc = new StreamingContext(StreamingContextStates.All, so);

        using var mem = new MemoryStream(bytes);
        var formatter = new BinaryFormatter(null, sc);
        // The binder is attached before Deserialize, so it vets every type name the payload asks
        // for, not just the root object. A rejection throws inside the try and makes this version
        // count as failed.
        formatter.Binder = new CommonObjectBinder();

        // A payload that deserializes to something other than a CommonObject also yields null
        // through the "as" cast. The caller then moves on to the next version.
        return formatter.Deserialize(mem) as CommonObject;
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// Restricts deserialization to geometry types defined by RhinoCommon.
    /// </summary>
    private sealed class CommonObjectBinder : SerializationBinder
    {
      /// <summary>
      /// BindToType ignores assemblyName and looks typeName up only in the assembly that defines
      /// CommonObject. Any name that does not resolve there, or that resolves to a type not derived
      /// from CommonObject, throws. The catch in the caller turns that throw into a null result for
      /// the version being tried.
      /// </summary>
      public override Type BindToType(string assemblyName, string typeName)
      {
        // The lookup uses throwOnError false, so an unknown name yields null and is reported by
        // the SerializationException below.
        var type = typeof(CommonObject).Assembly.GetType(typeName, false);
        if (type is null || !typeof(CommonObject).IsAssignableFrom(type))
          throw new SerializationException("Type not permitted: " + typeName);

        return type;
      }
    }
  }
}

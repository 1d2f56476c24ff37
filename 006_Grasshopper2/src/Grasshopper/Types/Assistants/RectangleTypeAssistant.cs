/*
 * Registers Rectangle3d as the data type named "Rectangle" and supplies its type-level services:
 * equality, ordering by circumference, copying, reading and writing through GrasshopperIO,
 * validity checks, text formatting and parsing, measurement, transformation and preview.
 * Formatting and parsing share one notation. FormatPartial writes origin, w and h parts, and
 * ParsePartial reads those keys back along with aliases and a center key. Parsing starts from an
 * existing rectangle, so any key that is left out keeps its old value. A transform keeps the
 * result a rectangle only when its corners agree with the matrix; otherwise it produces a
 * polyline.
 */
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Extensions;
using Grasshopper.Preview;
using Grasshopper.Types.Assistant;
using static Prose;
using System;
using System.Collections.Generic;
using Rectangle3d = Rhino.Geometry.Rectangle3d;
using Circle = Rhino.Geometry.Circle;
using Transform = Rhino.Geometry.Transform;
using Point3d = Rhino.Geometry.Point3d;
using GeometryBase = Rhino.Geometry.GeometryBase;
using BoundingBox = Rhino.Geometry.BoundingBox;

using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper.Types.Assistants
{
  public sealed class RectangleTypeAssistant : TypeAssistant<Rectangle3d>
  {
    public RectangleTypeAssistant() : base("Rectangle") { }
    /// <summary>
    /// Equality is exact for the plane and both intervals, with no tolerance.
    /// </summary>
    public override bool Same(Rectangle3d a, Rectangle3d b)
    {
      if (a.Plane.Equals(b.Plane) == false) return false;
      if (a.X.Equals(b.X) == false) return false;
      return a.Y.Equals(b.Y);
    }
    /// <summary>
    /// Rectangles with equal perimeters compare as equal, whatever their shape or position.
    /// </summary>
    public override int Sort(Rectangle3d a, Rectangle3d b) { return a.Circumference.CompareTo(b.Circumference); }

    /// <summary>
    /// Start and end are the same point because the curve is closed, and n reports its four edges.
    /// </summary>
    public override Text Text(Rectangle3d instance)
    {
      return Prose.Text.Create
      (
        "curve length:", instance.Circumference,
        " start:", instance.PointAt(0, 0),
        " end:", instance.PointAt(0, 0),
        " n:", 4
      );
    }
    /// <summary>
    /// Rectangle3d is a struct, so returning the value already hands back a copy.
    /// </summary>
    public override Rectangle3d Copy(Rectangle3d instance) { return instance; }
    public override bool Write(IWriter writer, Name location, Rectangle3d instance)
    {
      writer.Rectangle(location, instance);
      return true;
    }
    /// <summary>
    /// When the location holds no item, the output is a default rectangle and the method returns
    /// false.
    /// </summary>
    public override bool Read(IReader reader, Name location, out Rectangle3d instance)
    {
      if (reader.HasItem(location))
      {
        instance = reader.Rectangle(location);
        return true;
      }
      instance = default(Rectangle3d);
      return false;
    }
    /// <summary>
    /// Only the plane is checked here; the intervals are not inspected.
    /// </summary>
    public override bool Test(Rectangle3d instance, out string invalidReason)
    {
      if (instance.Plane.IsValid == false)
      {
        invalidReason = "Rectangle plane is not valid.";
        return false;
      }
      else
      {
        invalidReason = null;
        return true;
      }
    }
    public override string DescribePrimary(Pear<Rectangle3d> pear) { return FormatPartial(pear.Item); }
    /// <summary>
    /// A reference takes precedence over invalidity, and null means there is nothing extra to show.
    /// </summary>
    public override string DescribeSecondary(Pear<Rectangle3d> pear)
    {
      if (pear.Meta.HasReferenceId()) return "referenced";
      if (pear.Item.IsValid == false) return "invalid";
      return null;
    }

    /// <summary>
    /// Produces text such as "origin:(x, y, z) w:(a to b) h:(c to d)", which ParsePartial accepts
    /// back through its origin, w and h keys.
    /// </summary>
    public override string FormatPartial(Rectangle3d instance)
    {
      var origin_x = _formatLow.Format(instance.Plane.OriginX);
      var origin_y = _formatLow.Format(instance.Plane.OriginY);
      var origin_z = _formatLow.Format(instance.Plane.OriginZ);
      var x_interval = _formatLow.Format(instance.X.T0) + " to " + _formatLow.Format(instance.X.T1);
      var y_interval = _formatLow.Format(instance.Y.T0) + " to " + _formatLow.Format(instance.Y.T1);

      return $"origin:({origin_x}, {origin_y}, {origin_z}) w:({x_interval}) h:({y_interval})";
    }

    public override bool ParsePartial(string text, Rectangle3d existing, out Rectangle3d instance, out ParseFailure failure)
    {
      instance = existing;

      // Defer the basic checks to Prose.
      ParseKeyValueLine(text, out string indexString, out KeyValueFragment[] segments);
      // Any text outside the key-value fragments makes the whole input invalid.
      if (string.IsNullOrWhiteSpace(indexString) == false) { failure = new ParseFailure($"'{indexString.Trim()}' is not part of valid rectangle notation.", 0, indexString.Length); return false; }

      // Set up mutatable values for the primitours struct bits.
      bool center = false;
      // Each value starts from the existing rectangle, so a key that is left out keeps its current
      // origin, width or height.
      var origin = SingularValue<Point3d>.Create(existing.Plane.Origin);
      var width = SingularValue<Interval>.Create(existing.X);
      var height = SingularValue<Interval>.Create(existing.Y);

      // Adjust each mutatable value as we parse each named fragment.
      foreach (var segment in segments)
      {
        // Keys are case-insensitive and several aliases share each case.
        switch (segment.Key.ToLowerInvariant())
        {
          case "width":
          case "w":
          case "x":
            if (width.Assign(segment, out failure) == false) return false;
            break;
          case "height":
          case "h":
          case "y":
            if (height.Assign(segment, out failure) == false) return false;
            break;
          case "origin":
          case "o":
            if (origin.Assign(segment, out failure) == false) return false;
            break;
          // A center key fills the same origin holder, but marks it to be moved into the middle of
          // the rectangle after construction.
          case "centre":
          case "center":
          case "middle":
          case "c":
            if (origin.Assign(segment, out failure) == false) return false;
            center = true;
            break;
          default:
            failure = new ParseFailure($"The '{segment.Key}' name is not a valid part of rectangle notation.", segment.KeyStart, segment.ValueEnd);
            return false;
        }
      }
      failure = null;

      // Construct adjusted instance.
      var plane = existing.Plane;
      // The existing plane orientation is kept; only its origin moves.
      plane.Origin = origin.Value;

      instance = new Rectangle3d(plane, width.Value, height.Value);

      // The rectangle is shifted so its center lands on the given point. For example, on world XY
      // with width 0 to 10, height 0 to 4 and center (5,5,0), the first build has its center at
      // (10,7,0), and the translation by (-5,-2,0) moves it back to (5,5,0).
      if (center)
      {
        var difference = origin.Value - instance.Center;
        instance.Transform(Rhino.Geometry.Transform.Translation(difference));
      }

      return true;
    }

    public override bool Length(Rectangle3d instance, out double length) { return base.Length(instance, out length); }
    public override bool Area(Rectangle3d instance, out double area) { area = instance.Area; return true; }
    public override bool Volume(Rectangle3d instance, out double volume) { volume = 0.0; return true; }

    public override BoundingBox BoundingBox(Rectangle3d instance) { return instance.BoundingBox; }
    /// <summary>
    /// The box is built from the transformed corner polyline, so it fits the transformed shape
    /// rather than a transformed copy of the original box.
    /// </summary>
    public override BoundingBox TransformBox(Rectangle3d instance, Transform transformation) { return new BoundingBox(transformation.TransformList(instance.ToPolyline())); }
    public override object Transform(Rectangle3d instance, Transform matrix)
    {
      var candidate = instance;
      candidate.Transform(matrix);

      // moderate accuracy is required for this test, 0.1 % should suffice 
      var xy_scale = Math.Abs(instance.Width);
      var yx_scale = Math.Abs(instance.Height);
      var xy_lower = xy_scale < yx_scale ? xy_scale : yx_scale;
      var tolerance = (0.001 * xy_lower).Clip(1.0E-08, 1.0E-4);

      // The result stays a rectangle only if the matrix maps all four original corners onto the
      // candidate's corners. Transforms such as shear can fail this test.
      if (matrix.IsCorrect(instance.Corner(0), candidate.Corner(0), tolerance) &&
          matrix.IsCorrect(instance.Corner(1), candidate.Corner(1), tolerance) &&
          matrix.IsCorrect(instance.Corner(2), candidate.Corner(2), tolerance) &&
          matrix.IsCorrect(instance.Corner(3), candidate.Corner(3), tolerance))
        return candidate;

      // The fallback polyline keeps the exact transformed corners.
      var polyline = instance.ToPolyline();
      polyline.Transform(matrix);

      return polyline;
    }
    /// <summary>
    /// The morph runs on a NURBS copy, and the method returns null when the morph fails.
    /// </summary>
    public override object Deform(Rectangle3d instance, SpaceMorph morph)
    {
      var nurbs = instance.ToNurbsCurve();
      if (morph.Morph(nurbs)) return nurbs;
      return null;
    }

    /// <summary>
    /// An invalid rectangle yields no preview geometry at all.
    /// </summary>
    public override IEnumerable<GeometryBase> ToGeometry(Pear<Rectangle3d> pear)
    {
      if (pear.Item.IsValid) yield return new PolylineCurve(pear.Item.ToPolyline());
    }
    public override void Draw(Pear<Rectangle3d> pear, PreviewBag bag) { bag.AddCurve(pear); }
  }
}

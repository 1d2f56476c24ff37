/*
 * Gives Rectangle3d values their general handling: equality and sorting, display text, reading and
 * writing, validation, descriptions, parsing from typed text, measurements, bounding boxes,
 * nearest and furthest points, transformation, deformation and drawing. Parsing binds the text to
 * three required arguments (plane, x extent, y extent) and fills a rectangle that starts from the
 * existing value or a unit square on world XY. Transformation keeps the rectangle type only when
 * its corners land where the matrix puts them, otherwise it returns a polyline; deformation always
 * goes through a NURBS curve.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using static Grasshopper2.Prose;
using Rhino.Geometry;
using GrasshopperIO;

namespace Grasshopper2.Types.Assistants
{
  public sealed class RectangleTypeAssistant : TypeAssistant<Rectangle3d>
  {
    /// <summary>
    /// Parse reads the bound values by index in this order: 0 plane, 1 x extent, 2 y extent.
    /// </summary>
    private static readonly ArgumentSyntax[] _syntax =
    {
      ArgumentSyntax.Required("rectangle plane", "p", "pt", "pl", "point", "plane"),
      ArgumentSyntax.Required("rectangle width", "x", "w", "width"),
      ArgumentSyntax.Required("rectangle height", "y", "h", "height")
    };

    public RectangleTypeAssistant()
      : base("rectangle") { }

    public override IIcon Icon { get; } = StandardIcons.Parameters.Rectangle;

    /// <summary>
    /// Compares plane and both intervals exactly, so direction counts: X 0 to 1 and X 1 to 0 are
    /// different.
    /// </summary>
    public override bool Same(Rectangle3d a, Rectangle3d b)
    {
      return a.Plane.Equals(b.Plane) && a.X.Equals(b.X) && a.Y.Equals(b.Y);
    }

    public override int Sort(Rectangle3d a, Rectangle3d b)
    {
      // Orders by perimeter only, so rectangles with equal circumference sort as equal.
      return a.Circumference.CompareTo(b.Circumference);
    }

    public override Text Text(Rectangle3d instance)
    {
      return Prose.Text.Create("curve length:", instance.Circumference, 
        " start:", instance.PointAt(0, 0),
        " end:", instance.PointAt(0, 0),
        " n:", 4);
    }

    public override Rectangle3d Copy(Rectangle3d instance)
    {
      // Rectangle3d is a struct, so returning it hands back a copy.
      return instance;
    }

    public override bool Write(IWriter writer, Name location, Rectangle3d instance)
    {
      writer.Rectangle(location, instance);
      return true;
    }

    /// <summary>
    /// A missing item yields the default rectangle and false.
    /// </summary>
    public override bool Read(IReader reader, Name location, out Rectangle3d instance)
    {
      if (reader.HasItem(location))
      {
        instance = reader.Rectangle(location);
        return true;
      }

      instance = default;
      return false;
    }

    public override bool Test(Rectangle3d instance, out string invalidReason)
    {
      Sentence sentence = new Sentence();
      
      Validity.Describe(sentence, instance);

      invalidReason = (string)sentence;
      // Valid exactly when Validity.Describe adds nothing to the sentence.
      return sentence.Count == 0;
    }

    public override string DescribePrimary(Pear<Rectangle3d> pear)
    {
      return Format(pear.Item);
    }

    public override string DescribeSecondary(Pear<Rectangle3d> pear)
    {
      // Reference status is checked before validity, so a referenced invalid rectangle reports
      // "referenced".
      if (pear.Meta.HasReferenceId())
        return "referenced";

      if (!pear.Item.IsValid)
        return "invalid";

      return null;
    }

    /// <summary>
    /// Shows the plane origin and both intervals, but not the plane axes.
    /// </summary>
    public override string Format(Rectangle3d instance)
    {
      string ox = FormatMin.Format(instance.Plane.OriginX);
      string oy = FormatMin.Format(instance.Plane.OriginY);
      string oz = FormatMin.Format(instance.Plane.OriginZ);
      string xd = $"{FormatMin.Format(instance.X.T0)} to {FormatMin.Format(instance.X.T1)}";
      string yd = $"{FormatMin.Format(instance.Y.T0)} to {FormatMin.Format(instance.Y.T1)}";

      return $"p:({ox}, {oy}, {oz}) x:({xd}) y:({yd})";
    }

    public override IEnumerable<string> Constructors
    {
      get
      {
        yield return "rc";
        yield return "rec";
        yield return "rectangle";
      }
    }

    private static bool Extent(Fragments view, Interval existing, out Interval extent, out Result<Interval> failure)
    {
      // A plain number is a size centred on the existing interval's midpoint; e.g. an existing 0
      // to 1 and the number 4 give -1.5 to 2.5. Anything else must parse as an interval.
      Result<double> ratio = Interpret.Number(view);
      if (ratio.Success)
      {
        double instanceMid = existing.Mid;
        extent = new Interval(instanceMid - ratio.Value / 2, instanceMid + ratio.Value / 2);
        failure = null;
        return true;
      }

      failure = Interpret.Interval(view);
      extent = failure.Value;
      return failure.Success;
    }

    public override Result<Rectangle3d> Parse(string constructor, string text, Pear<Rectangle3d> existing)
    {
      // Obtain the default value or the existing value.
      Rectangle3d output = existing?.Item ?? 
        new Rectangle3d(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1));

      // Binding fails unless all three required arguments are found, and its failure is returned
      // unchanged.
      if (!Interpret.Bind(Fragments.Create(text, Fragmentation.Default).Reduced.InnerContent, _syntax, out Argument[] arguments, out Result<Rectangle3d> failure))
        return failure;

      Fragments plane = arguments[0].Value;
      Fragments xExtent = arguments[1].Value;
      Fragments yExtent = arguments[2].Value;

      Result<Plane> result = Interpret.Frame(plane, output.Plane);
      // Each failure is returned with the partly built rectangle attached as its value.
      if (!result.Success) return result.WithValue(output);
      output.Plane = result.Value;

      // Numeric extents are centred on the existing X and Y intervals, because the new ones are
      // only assigned once both have parsed.
      if (!Extent(xExtent, output.X, out Interval x, out Result<Interval> xFailure))
        return xFailure.WithValue(output);

      if (!Extent(yExtent, output.Y, out Interval y, out Result<Interval> yFailure))
        return yFailure.WithValue(output);

      output.X = x;
      output.Y = y;

      return Result<Rectangle3d>.Succeed(output, text);
    }

    public override bool Length(Rectangle3d instance, out double length)
    {
      length = instance.Circumference;
      return true;
    }

    public override bool Area(Rectangle3d instance, out double area)
    {
      area = instance.Area;
      return true;
    }

    public override bool Volume(Rectangle3d instance, out double volume)
    {
      // A flat outline encloses no volume.
      volume = 0;
      return true;
    }

    public override BoundingBox BoundingBox(Rectangle3d instance)
    {
      return instance.BoundingBox;
    }

    public override BoundingBox TransformBox(Rectangle3d instance, Transform transformation)
    {
      // Boxes the transformed corners, which is exact for straight sides.
      return new BoundingBox(transformation.TransformList(instance.ToPolyline())); 
    }
    public override bool ClosestPoint(Rectangle3d instance, Point3d locus, out Point3d site)
    {
      // false asks for the nearest point on the edges, not inside the filled rectangle.
      site = instance.ClosestPoint(locus, false);
      return site.IsValid;
    }

    public override bool FurthestPoint(Rectangle3d instance, Point3d locus, out Point3d site)
    {
      // Corners suffice because the furthest point of a convex polygon is always a vertex.
      site = FurthestOf(locus, new Point3d[]
      {
        instance.Corner(0),
        instance.Corner(1),
        instance.Corner(2),
        instance.Corner(3) 
      });
      return site.IsValid;
    }

    public override object Transform(Rectangle3d instance, Transform matrix)
    {
      Rectangle3d rect = instance;
      rect.Transform(matrix);

      // A loose correctness test: each corner of the transformed rectangle has to match the
      // transformed original corner within a tolerance derived from the rectangle size.
      // If it fails the rectangle is transformed as a polyline instead.

      double wIn = Math.Abs(instance.Width);
      double hIn = Math.Abs(instance.Height);
      // The tolerance is 0.001 of the shorter side, clamped to 1E-8 to 1E-4; e.g. a 20 by 50
      // rectangle gives 0.02, clamped to 1E-4, while a 0.005 side gives 5E-6.
      double tol = (0.001 * Math.Min(wIn, hIn)).Clip(1E-8, 1E-4);

      bool correct =
        matrix.IsCorrect(instance.Corner(0), rect.Corner(0), tol) &&
        matrix.IsCorrect(instance.Corner(1), rect.Corner(1), tol) &&
        matrix.IsCorrect(instance.Corner(2), rect.Corner(2), tol) &&
        matrix.IsCorrect(instance.Corner(3), rect.Corner(3), tol);

      if (correct)
        return rect;

      // The polyline is rebuilt from the untransformed input, so the matrix is applied only once.
      Polyline poly = instance.ToPolyline();

      poly.Transform(matrix);

      return poly;
    }

    public override object Deform(Rectangle3d instance, SpaceMorph morph)
    {
      // Use a nurbs curve because moving the corners of a polyline by a large amount can produce
      // very annoying results in the tessellation.
      NurbsCurve nc = instance.ToNurbsCurve();

      if (morph.Morph(nc))
        return nc;

      // Null signals that the morph failed.
      return null;
    }

    public override IEnumerable<GeometryBase> ToGeometry(Pear<Rectangle3d> pear)
    {
      // Invalid rectangles produce no geometry.
      if (pear.Item.IsValid)
        yield return new PolylineCurve(pear.Item.ToPolyline());
    }

    public override void Draw(Pear<Rectangle3d> pear, DisplayBag bag)
    {
      bag.AddCurve(pear);
    }
  }
}

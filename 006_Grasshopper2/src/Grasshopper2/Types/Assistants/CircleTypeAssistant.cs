/*
 * Supplies the Circle-specific behaviour the type system needs: equality and ordering, display
 * text, persistence as a plane plus radius, validity messages, text parsing, measurements,
 * transformation and interactive picking. Write and Read share the two key constants and must stay
 * in step. Parse depends on the fixed order of the two argument syntax entries. Circle is a value
 * type, so Copy can return its argument and Transform can alter a local copy. Results a Circle
 * cannot represent after a transform or morph come back as NURBS curves.
 */
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using static Grasshopper2.Prose;
using Rhino.Geometry;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;
using GrasshopperIO;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;

namespace Grasshopper2.Types.Assistants {

  /// <summary>
  /// The <see cref="CircleTypeAssistant"/> is used for handling <see cref="Circle"/>
  /// data in Grasshopper.
  /// </summary>
  public sealed class CircleTypeAssistant : TypeAssistant<Circle> {

    /// <summary>
    /// These keys tie Write to Read. Data written under one key is not found by Read under another.
    /// </summary>
    private const string IoPlaneKey = "plane";
    private const string IoRadiusKey = "radius";

    /// <summary>
    /// Parse reads args[0] as the centre and args[1] as the size, so the order matters. The alias
    /// used for the size decides whether it is treated as a radius, diameter or circumference.
    /// </summary>
    private static readonly ArgumentSyntax[] _syntax = {
      ArgumentSyntax.Required("circle centre", "centre", "c", "center", "p", "pt", "pl", "point", "plane"),
      ArgumentSyntax.Required("circle size", "radius", "r", "d", "diameter", "length", "perimeter", "circumference")
    };

    /// <inheritdoc/>
    public override IIcon Icon { get; } = StandardIcons.Parameters.Circle;

    /// <inheritdoc/>
    public CircleTypeAssistant(): base("circle") { }

    // Internals

    /// <inheritdoc/>
    public override bool Same(Circle a, Circle b) {
      // Exact comparison without tolerance, so circles differing only by rounding are not the
      // same.
      if (!a.Radius.Equals(b.Radius)) return false;
      return a.Plane.Equals(b.Plane);
    }

    /// <inheritdoc/>
    public override int Sort(Circle a, Circle b) {
      // Orders by size only, so circles of equal radius compare equal wherever they are.
      return a.Circumference.CompareTo(b.Circumference);
    }

    /// <inheritdoc/>
    public override Text Text(Circle instance) {
      // Start and end both use parameter 0 because the circle is closed.
      return Prose.Text.Create(
        "curve length:", instance.Circumference,
        " start:", instance.PointAt(0.0),
        " end:", instance.PointAt(0.0),
        " centre:", instance.Center,
        " normal:", instance.Normal
      );
    }

    /// <inheritdoc/>
    public override Circle Copy(Circle instance) {
      // Circle is a struct, so returning it hands back an independent value.
      return instance;
    }

    /// <inheritdoc/>
    public override void Draw(Pear<Circle> pear, DisplayBag bag) {
      bag.AddCurve(pear);
    }

    /// <inheritdoc/>
    public override bool Write(IWriter writer, Name location, Circle instance) {
      // Data goes into a child writer at the given location, which Read reaches through
      // FindReader.
      writer = writer.CreateWriter(location);

      writer.Plane(IoPlaneKey, instance.Plane);
      writer.Number64(IoRadiusKey, instance.Radius);

      return true;
    }

    /// <inheritdoc/>
    public override bool Read(IReader reader, Name location, out Circle instance) {
      reader = reader.FindReader(location);
      // A missing child or key yields a default circle and false.
      if (reader is null || !reader.HasItem(IoPlaneKey) || !reader.HasItem(IoRadiusKey)) {
        instance = default;
        return false;
      }

      Plane plane = reader.Plane(IoPlaneKey);
      double radius = reader.Number64(IoRadiusKey);

      instance = new Circle(plane, radius);
      return true;
    }

    /// <inheritdoc/>
    public override bool Test(Circle instance, out string invalidReason) {
      if (instance.IsValid) {
        invalidReason = null;
        return true;
      }

      var sentence = new Sentence();
      Validity.Describe(sentence, instance);
      invalidReason = (string)sentence;
      // Whether this succeeds depends on whether Validity.Describe added any words to the
      // sentence.
      return sentence.Count == 0;
    }

    /// <inheritdoc/>
    public override string DescribePrimary(Pear<Circle> pear) {
      return this.Format(pear.Item);
    }

    /// <inheritdoc/>
    public override string DescribeSecondary(Pear<Circle> pear) {
      // Referenced metadata takes precedence over the validity note.
      if (Pear.HasMeta(pear) && pear.Meta.HasReferenceId())
        return "referenced";

      if (!pear.Item.IsValid)
        return "invalid";

      return null;
    }

    /// <inheritdoc/>
    public override string Format(Circle instance) {
      string x = FormatMid.Format(instance.Center.X);
      string y = FormatMid.Format(instance.Center.Y);
      string z = FormatMid.Format(instance.Center.Z);

      // A centre on world Z = 0 is shown with two coordinates, otherwise with three.
      if (Math.Abs(instance.Center.Z) < 1e-16)
        return "centre:(" + x + ", " + y + ") radius:" + FormatMid.Format(instance.Radius);

      return "centre:(" + x + ", " + y + ", " + z + ") radius:" + FormatMid.Format(instance.Radius);
    }

    /// <inheritdoc/>
    public override Result<Circle> Parse(string constructor, string text, Pear<Circle> existing) {
      // Without an existing value, parsing starts from a unit circle on World XY. Parsed parts
      // then overwrite it.
      var circle = existing?.Item ?? new Circle(Plane.WorldXY, 1.0);

      var fragments = Fragments.Create(text);
      if (!Interpret.Bind<Circle>(fragments.Reduced.InnerContent, _syntax, out Argument[] args, out Result<Circle> result))
        return result;

      // The centre text is read relative to the current plane. A failure returns the error
      // carrying the unchanged circle.
      var centerResult = Interpret.Frame(args[0].Value, circle.Plane);
      if (!centerResult.Success)
        return centerResult.WithValue(circle);
      circle.Plane = centerResult.Value;

      var r = Interpret.Number(args[1].Value);
      if (!r.Success)
        return r.WithValue(circle);

      double radius = r.Value;
      // Converts the size to a radius. A diameter is halved, and a circumference is divided by two
      // pi. Example: circumference 10 gives a radius of about 1.59.
      if (args[1].Matches("d", "diameter"))
        radius *= 0.5;
      else if (args[1].Matches("length", "perimeter", "circumference"))
        radius *= 0.15915494309189535; // 1.0 / (Maths.TwoPi);

      circle.Radius = radius;

      return Result<Circle>.Succeed(circle, text);
    }

    /// <inheritdoc/>
    public override IEnumerable<string> Constructors {
      get { yield return "circle"; }
    }

    /// <inheritdoc/>
    public override BoundingBox BoundingBox(Circle instance) {
      return instance.BoundingBox;
    }

    /// <inheritdoc/>
    public override BoundingBox TransformBox(Circle instance, Transform transformation) {
      // Boxing the transformed NURBS form copes with transforms that turn the circle into an
      // ellipse.
      return instance.ToNurbsCurve().GetBoundingBox(transformation);
    }

    /// <inheritdoc/>
    public override bool Length(Circle instance, out double length) {
      // An invalid circle reports NaN and false.
      if (instance.IsValid) {
        length = instance.Circumference;
        return true;
      }

      length = double.NaN;
      return false;
    }

    /// <inheritdoc/>
    public override bool Area(Circle instance, out double area) {
      if (instance.IsValid) {
        area = Maths.Pi * instance.Radius * instance.Radius;
        return true;
      }

      area = double.NaN;
      return false;
    }

    /// <inheritdoc/>
    public override bool Volume(Circle instance, out double volume) {
      // A curve encloses no volume, so zero is a valid answer.
      volume = 0.0;
      return true;
    }

    /// <inheritdoc/>
    public override bool ClosestPoint(Circle instance, Point3d locus, out Point3d site) {
      site = instance.ClosestPoint(locus);
      return site.IsValid;
    }

    /// <inheritdoc/>
    public override bool FurthestPoint(Circle instance, Point3d locus, out Point3d site) {
      if (!instance.ClosestParameter(locus, out double t)) {
        site = instance.PointAt(0.0);
        return false;
      }

      // The furthest point lies half a turn from the closest. If no closest parameter is found,
      // the seam point is given but false is returned.
      t += Maths.Pi;
      t = Maths.Wrap(t, 0.0, Maths.TwoPi);

      site = instance.PointAt(t);
      return true;
    }

    /// <inheritdoc/>
    public override IEnumerable<GeometryBase> ToGeometry(Pear<Circle> pear) {
      // Invalid circles produce no geometry at all.
      if (pear.Item.IsValid) {
        yield return new ArcCurve(pear.Item);
      }
    }

    /// <inheritdoc/>
    public override object Transform(Circle instance, Transform matrix) {
      // The struct copy leaves the instance untouched for the checks below.
      Circle copy = instance;
      copy.Transform(matrix);

      // The tolerance is 0.1 percent of the radius, clipped to between 1e-8 and 1e-4. Example:
      // radius 10 gives 0.01, clipped to 1e-4.
      double eps = (instance.Radius * 0.001).Clip(0.00000001, 0.0001);
      // Two points on the transformed circle are checked against where the matrix sends them. If
      // either is off, the circle could not follow the transform, and a transformed NURBS curve is
      // returned instead.
      if (matrix.IsCorrect(instance.PointAt(0.0), copy.PointAt(0.0), eps) &&
          matrix.IsCorrect(instance.PointAt(2.0), copy.PointAt(2.0), eps)) {
        return copy;
      }

      var nurbsCurve = instance.ToNurbsCurve();
      nurbsCurve.Transform(matrix);
      return nurbsCurve;
    }

    /// <inheritdoc/>
    public override object Deform(Circle instance, SpaceMorph morph) {
      // A morph can bend the circle arbitrarily, so the NURBS form is always used.
      var nurbsCurve = instance.ToNurbsCurve();
      morph.Morph(nurbsCurve);
      return nurbsCurve;
    }

    // Interactions.

    /// <inheritdoc/>
    public override bool Pick(Pear<Circle> existing, out Pear<Circle> pear) {
      // The circle is picked by radius. An existing value supplies the default size, and its
      // metadata carries over. A cancelled pick yields null and false.
      var picker = new GetCircle() {
        InDiameterMode = false,
      };

      if (existing is not null)
        picker.DefaultSize = existing.Item.Radius;

      if (picker.Get(out Circle circle) == Rhino.Commands.Result.Success) {
        pear = Pear<Circle>.Create(circle, existing?.Meta);
        return true;
      }

      pear = null;
      return false;
    }
  }
}

/*
 * Supplies arc behaviour to the generic type-assistant base: equality, ordering by length, display
 * text, storage, validation, notation formatting and parsing, measures, transformation and
 * interactive picking. Stored arcs hold a plane, a radius and an angle interval, and both Read and
 * ParsePartial rebuild an arc as a circle on that plane with that interval. When an Arc struct
 * can't follow an operation exactly, Transform and Deform return a NURBS curve instead, so those
 * methods return object. Pick and AlignArcWithWorld go through
 * PlaneTypeAssistant.AlignPlaneWithWorld to align the arc's plane with the world.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Data.Meta;
using Grasshopper.Extensions;
using Grasshopper.Preview;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Numeric;
using Grasshopper.UI;
using GrasshopperIO;
using GrasshopperIO.DataBase;
using Prose;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input.Custom;

namespace Grasshopper.Types.Assistants {
  public sealed class ArcTypeAssistant : TypeAssistant<Arc> {
    public ArcTypeAssistant()
      : base("Arc") { }

    public override bool Same(Arc a, Arc b) { return a.Equals(b); }
    /// <summary>
    /// Orders by curve length only, so two different arcs of equal length compare as equal here
    /// even though Same tells them apart.
    /// </summary>
    public override int Sort(Arc a, Arc b) { return a.Length.CompareTo(b.Length); }

    public override Text Text(Arc instance) {
      return Prose.Text.Create("curve length:", instance.Length, " " +
                         "start:", instance.StartPoint, " " +
                         "end:", instance.EndPoint, " " +
                         "mid:", instance.MidPoint);
    }

    /// <summary>
    /// Arc is a value type, so returning the argument already hands back an independent copy.
    /// </summary>
    public override Arc Copy(Arc instance) { return instance; }
    public override void Draw(Data.Pear<Arc> pear, PreviewBag bag) { bag.AddCurve(pear); }

    #region [ I/O ]

    private const string IoPlaneKey = "plane";
    private const string IoRadiusKey = "radius";
    private const string IoAngleKey = "angle";

    /// <summary>
    /// All three values go into a nested writer created at location, and Read looks for them under
    /// that same nested location.
    /// </summary>
    public override bool Write(IWriter writer, Name location, Arc instance) {
      writer = writer.CreateWriter(location);
      writer.Plane(IoPlaneKey, instance.Plane);
      writer.Number64(IoRadiusKey, instance.Radius);
      writer.Interval(IoAngleKey, instance.AngleDomain);
      return true;
    }

    public override bool Read(IReader reader, Name location, out Arc instance) {
      reader = reader.FindReader(location);
      // If any of the three keys is missing, the read fails and returns a default arc rather than
      // a partly built one.
      if (reader == null || !reader.HasItem(IoPlaneKey) || !reader.HasItem(IoRadiusKey) || !reader.HasItem(IoAngleKey)) {
        instance = default(Arc);
        return false;
      }

      var plane  = reader.Plane(IoPlaneKey);
      var radius = reader.Number64(IoRadiusKey);
      var angle  = reader.Interval(IoAngleKey);
      instance = new Arc(new Circle(plane, radius), angle);
      return true;
    }

    public override bool Test(Arc instance, out string invalidReason) {
      if (instance.IsValid) {
        invalidReason = null;
        return true;
      }

      // Radius, angle domain and plane are each checked separately, so one reason can list several
      // clauses joined by the formatter.
      var formatter = new SentenceFormatter {FinalSeparator = ", and ", PluralTerminator = " either."};
      var radius    = instance.Radius;
      // RhinoMath.UnsetValue counts as "not a number", the same as NaN.
      if (double.IsNaN(radius) || radius.Equals(RhinoMath.UnsetValue))
        formatter.AddClause("the radius isn't a number");
      else if (double.IsInfinity(radius))
        formatter.AddClause("the radius is infinite");
      if (!instance.AngleDomain.IsValid) formatter.AddClause("the angle domain isn't valid");
      if (!instance.Plane.IsValid) formatter.AddClause("the plane isn't valid");

      invalidReason = formatter;
      return false;
    }

    #endregion

    #region [ Presentation ]

    public override string DescribePrimary(Data.Pear<Arc> pear) { return FormatPartial(pear.Item); }

    public override string DescribeSecondary(Data.Pear<Arc> pear) {
      if (pear.Meta.HasReferenceId()) return "referenced";
      if (!pear.Item.IsValid) return "invalid";
      // A full circle is described as closed, and a valid open arc gets no secondary text.
      return pear.Item.IsCircle ? "closed" : null;
    }

    /// <summary>
    /// Writes the centre, radius, start and sweep under keys that ParsePartial accepts. Angles are
    /// shown in degrees.
    /// </summary>
    public override string FormatPartial(Arc instance) {
      var x = _formatLow.Format(instance.Center.X);
      var y = _formatLow.Format(instance.Center.Y);
      var z = _formatLow.Format(instance.Center.Z);

      var radius = " radius:" + _formatMid.Format(instance.Radius);
      var start  = " start:" + _formatLow.Format(instance.StartAngleDegrees) + "°";
      var sweep  = " sweep:" + _formatLow.Format(instance.AngleDegrees) + "°";
      // A start angle that is zero to within 1e-12 degrees is left out of the text entirely.
      if (Math.Abs(instance.StartAngleDegrees) < 1e-12) start = string.Empty;

      return $"centre:({x}, {y}, {z}){radius}{start}{sweep}";
    }

    /// <summary>
    /// Each part starts from the existing arc, and only keys present in the text replace it. The
    /// existing plane's orientation is always kept, and only its origin can move.
    /// </summary>
    public override bool ParsePartial(string text, Arc existing, out Arc instance, out ParseFailure failure) {
      instance = existing;

      // Any leftover text that isn't key-value notation fails the whole parse before any key is
      // looked at.
      ParseKeyValueLine(text, out var invalidNotationText, out var fragments);
      if (!string.IsNullOrWhiteSpace(invalidNotationText)) {
        failure = new ParseFailure($"'{invalidNotationText.Trim()}' is not part of valid arc notation.", 0, invalidNotationText.Length);
        return false;
      }

      var origin    = SingularValue<Point3d>.Create(existing.Plane.Origin);
      var radius    = SingularValue<double>.Create(existing.Radius);
      var start     = SingularValue<Angle>.Create(Angle.FromRadians(existing.StartAngle));
      var sweep     = SingularValue<Angle>.Create(Angle.FromRadians(existing.Angle));

      foreach (var fragment in fragments) {
        // Keys are matched case-insensitively. IoRadiusKey and IoAngleKey double as the notation
        // names "radius" and "angle".
        switch (fragment.Key.ToLowerInvariant()) {
          case IoRadiusKey:
          case "r":
            if (!radius.Assign(fragment, out failure)) return false;
            break;
          case "diameter":
          case "d":
            if (!radius.Assign(fragment, out failure)) return false;
            // A diameter is read into the radius slot and then halved, so "d:10" gives radius 5.
            radius.OverrideValue(radius.Value / 2.0);
            break;
          case "start":
            if (!start.Assign(fragment, out failure)) return false;
            break;
          case IoAngleKey:
          case "sweep":
            if (!sweep.Assign(fragment, out failure)) return false;
            break;
          case "centre":
          case "center":
          case "origin":
          case "middle":
          case "c":
          case "o":
            if (!origin.Assign(fragment, out failure)) return false;
            break;
          default:
            // The failure span runs from the unknown key's start to the end of its value.
            failure = new ParseFailure($"The '{fragment.Key}' name is not a valid part of arc notation.", fragment.KeyStart, fragment.ValueEnd);
            return false;
        }
      }

      failure  = null;
      var plan = existing.Plane;
      plan.Origin = origin.Value;
      // The angle interval runs from start to start plus sweep in radians. For example, start 30°
      // and sweep 90° give an interval of about 0.524 to 2.094.
      instance    = new Arc(new Circle(plan, radius.Value), new Interval(start.Value.Radians, start.Value.Radians + sweep.Value.Radians));
      return true;
    }

    #endregion

    #region [ Geometry Traits ]

    public override BoundingBox BoundingBox(Arc instance) { return instance.BoundingBox(); }
    /// <summary>
    /// Converting to NURBS lets GetBoundingBox apply the transformation while computing the box.
    /// </summary>
    public override BoundingBox TransformBox(Arc instance, Transform transformation) { return instance.ToNurbsCurve().GetBoundingBox(transformation); }

    public override bool Length(Arc instance, out double length) {
      if (!instance.IsValid) {
        length = double.NaN;
        return false;
      }

      length = instance.Length;
      return true;
    }

    public override bool Area(Arc instance, out double area) {
      if (!instance.IsValid) {
        area = double.NaN;
        return false;
      }

      // Only a full circle encloses an area; an open arc reports zero and still succeeds.
      area = instance.IsCircle ? Math.PI * instance.Radius * instance.Radius : 0.0;
      return true;
    }

    public override bool Volume(Arc instance, out double volume) {
      // Reports zero and success for every arc, valid or not.
      volume = 0;
      return true;
    }

    #endregion

    #region [ Operations ]

    public override bool ClosestPoint(Arc instance, Point3d locus, out Point3d site) {
      site = instance.ClosestPoint(locus);
      return site.IsValid;
    }

    public override bool FurthestPoint(Arc instance, Point3d locus, out Point3d site) {
      // Uses the full circle. The parameter closest to locus is turned by π to the opposite side
      // and wrapped into 0..2π, so a closest point at π/2 becomes 3π/2. If the closest-parameter
      // lookup fails, the midpoint is returned with false.
      var circle = new Circle(instance.Plane, instance.Radius);
      if (!circle.ClosestParameter(locus, out var t)) {
        site = instance.MidPoint;
        return false;
      }

      t    = Maths.Wrap(t + Math.PI, 0, Math.PI * 2);
      site = circle.PointAt(t);
      if (instance.IsCircle) return true;
      // For an open arc, the opposite circle point may lie off the arc, so it is pulled back to
      // the nearest point on the arc.
      site = instance.ClosestPoint(site);
      return true;
    }

    /// <summary>
    /// Arcs expose no control points, so assigning points returns the arc unchanged.
    /// </summary>
    public override ControlPoint[] ControlPointsExtract(Arc instance) { return new ControlPoint[] { }; }
    public override object ControlPointsAssign(Arc instance, ControlPoint[] points) { return instance; }

    #endregion

    #region [ Realization ]

    public override IEnumerable<GeometryBase> ToGeometry(Data.Pear<Arc> pear) {
      // An invalid arc yields no geometry at all.
      if (pear.Item.IsValid) yield return new ArcCurve(pear.Item);
    }

    #endregion

    #region [ Alterations ]

    /// <summary>
    /// Transforms a copy as an arc, then compares start, end, mid and a point at 30% of the angle
    /// domain against where the matrix sends the originals. If all four agree, the arc is returned;
    /// otherwise a transformed NURBS curve is returned. The tolerance is 0.1% of the radius clamped
    /// to 1e-8..1e-4, so radius 5 gives 1e-4 and radius 0.001 gives 1e-6.
    /// </summary>
    public override object Transform(Arc instance,
                                     Transform matrix) {
      var morph      = instance;
      morph.Transform(matrix);
      var domain     = instance.AngleDomain.ParameterAt(0.3);
      var difference = instance.Radius * 0.001;
      var tolerance  = difference.Clip(1e-8, 0.0001);
      if (matrix.IsCorrect(instance.StartPoint, morph.StartPoint, tolerance) &&
          matrix.IsCorrect(instance.EndPoint, morph.EndPoint, tolerance) &&
          matrix.IsCorrect(instance.MidPoint, morph.MidPoint, tolerance) &&
          matrix.IsCorrect(instance.PointAt(domain), morph.PointAt(domain), tolerance)) return morph;

      var nurbs = instance.ToNurbsCurve();
      nurbs.Transform(matrix);
      return nurbs;
    }

    /// <summary>
    /// A space morph always produces a NURBS curve, never an arc.
    /// </summary>
    public override object Deform(Arc instance, SpaceMorph morph) {
      var nurbs = instance.ToNurbsCurve();
      morph.Morph(nurbs);
      return nurbs;
    }

    public static bool AlignArcWithWorld(Arc arc, out Arc aligned) {
      aligned = arc;
      // If the plane can't be aligned, aligned stays equal to the input arc and false is returned.
      if (!PlaneTypeAssistant.AlignPlaneWithWorld(arc.Plane, out var align)) return false;
      // Subtracts the signed angle between the old and new x-axes from the angle interval, so the
      // arc keeps the same points in space after its plane rotates.
      var d = Vector3d.VectorAngle(arc.Plane.XAxis, align.XAxis, align); // sign is important!
      aligned = new Arc(new Circle(align, arc.Radius), arc.AngleDomain - d);
      return true;
    }

    #endregion

    #region [ Composition ]

    public override bool Pick(Data.Pear<Arc> existing, out Data.Pear<Arc> pear) {
      var pick = new GetArc();
      if (!existing.IsEmpty) pick.DefaultRadius = existing.Item.Radius;
      if (pick.Get(out var arc) == Result.Success) {
        // The return value is ignored; if alignment fails, the picked arc is used as it is.
        AlignArcWithWorld(arc, out var aligned);
        // The picked arc keeps the existing item's metadata.
        pear = new Data.Pear<Arc>(aligned, existing.Meta);
        return true;
      }

      // A cancelled or failed pick yields an empty pear.
      pear = Data.Garden.PearEmpty<Arc>();
      return false;
    }

    #endregion
  }
}

/*
 * Supplies the arc type's equality, ordering, text, storage, text parsing, measurements,
 * transforms and interactive picking to the surrounding type system. An arc is stored as a plane,
 * a radius and an angle interval inside a child writer at the given location, and Read rebuilds it
 * through a Circle from the same three keys. Parse binds the text against _syntax and fills plane,
 * radius, optional start angle and sweep in that order, on top of an existing arc or a default
 * half circle. Transform keeps the result an Arc only when sampled points confirm the matrix
 * preserves it, otherwise it falls back to a NURBS curve. Pick gets an arc from Rhino and passes
 * it through AlignArcWithWorld.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.UI;

using Eto.Forms;

using GrasshopperIO;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Types.Assistants
{
    public sealed class ArcTypeAssistant : TypeAssistant<Arc>
    {
        /// <summary>
        /// Parse reads the bound arguments by position, so this order is relied on: index 0 plane,
        /// 1 radius, 2 optional start (null when absent), 3 sweep. Using the "d" or "diameter"
        /// alias makes Parse halve the radius value.
        /// </summary>
        private static readonly ArgumentSyntax[] _syntax = new ArgumentSyntax[]
        {
            ArgumentSyntax.Required("arc plane", "p", "pt", "point", "pl", "plane"),
            ArgumentSyntax.Required("arc radius", "r", "radius", "d", "diameter"),
            ArgumentSyntax.Optional("arc start angle", "s", "start"),
            ArgumentSyntax.Required("arc sweep angle", "a", "angle", "sweep"),
        };

        public override IIcon Icon { get; } = StandardIcons.Parameters.Arc;

        private const string IoPlaneKey = "plane";
        private const string IoRadiusKey = "radius";
        private const string IoAngleKey = "angle";

        public ArcTypeAssistant() : base("arc")
        {
        }

        public override bool Same(Arc a, Arc b)
        {
            return a.Equals(b);
        }

        public override int Sort(Arc a, Arc b)
        {
            // Orders by curve length only, so two different arcs of equal length sort as equal
            // even though Same reports them different.
            return a.Length.CompareTo(b.Length);
        }

        public override Prose.Text Text(Arc instance)
        {
            return Prose.Text.Create(
                "curve length:", instance.Length, " " +
                "start:", instance.StartPoint, " " +
                "end:", instance.EndPoint, " " +
                "mid:", instance.MidPoint);
        }

        public override Arc Copy(Arc instance)
        {
            // Arc is a struct, so returning it already hands back an independent value.
            return instance;
        }

        public override void Draw(
            Pear<Arc> pear,
            DisplayBag bag)
        {
            bag.AddCurve(pear);
        }

        public override bool Write(
            IWriter writer,
            Name location,
            Arc instance)
        {
            // The parameter is replaced by a child writer, so the three keys live under location;
            // Read must look them up through FindReader with the same location.
            writer = writer.CreateWriter(location);
            writer.Plane(IoPlaneKey, instance.Plane);
            writer.Number64(IoRadiusKey, instance.Radius);
            writer.Interval(IoAngleKey, instance.AngleDomain);
            return true;
        }

        public override bool Read(
            IReader reader,
            Name location,
            out Arc instance)
        {
            reader = reader.FindReader(location);

            // Any missing key fails the whole read with a default arc; nothing is partially
            // restored.
            if (reader is null ||
                !reader.HasItem(IoPlaneKey) ||
                !reader.HasItem(IoRadiusKey) ||
                !reader.HasItem(IoAngleKey))
            {
                instance = default;
                return false;
            }

            var plane = reader.Plane(IoPlaneKey);
            var radius = reader.Number64(IoRadiusKey);
            var angle = reader.Interval(IoAngleKey);

            // Start and sweep both come from the stored interval; for example, an interval of 0.5
            // to 2.0 radians gives a start of 0.5 and a sweep of 1.5.
            instance = new Arc(new Circle(plane, radius), angle);
            return true;
        }

        public override bool Test(
            Arc instance,
            out string? invalidReason)
        {
            if (instance.IsValid)
            {
                invalidReason = null;
                return true;
            }

            // For an invalid arc, Validity.Describe collects the reasons and the sentence text
            // becomes invalidReason. The result is true only if no reason was added.
            var sentence = new Sentence();
            Validity.Describe(sentence, instance);

            invalidReason = sentence;
            return sentence.Count is 0;
        }

        public override string DescribePrimary(Pear<Arc> pear)
        {
            // The radius uses FormatMid, while the angle (in degrees) and the centre coordinates
            // use FormatMin.
            var radius = FormatMid.Format(pear.Item.Radius);
            var angleDegrees = FormatMin.Format(pear.Item.AngleDegrees);
            var centerX = FormatMin.Format(pear.Item.Center.X);
            var centerY = FormatMin.Format(pear.Item.Center.Y);
            var centerZ = FormatMin.Format(pear.Item.Center.Z);

            return $"c:({centerX}, {centerY}, {centerZ}) r:{radius} a:{angleDegrees}°";
        }

        public override string? DescribeSecondary(Pear<Arc> pear)
        {
            // The checks are ordered: a reference id wins over invalidity, which wins over a full
            // circle; a plain valid open arc gets no secondary text.
            if (pear.HasMeta() && pear.Meta.HasReferenceId())
                return "referenced";

            if (pear.Item.IsValid is false)
                return "invalid";

            if (pear.Item.IsCircle)
                return "closed";

            return null;
        }

        public override string Format(Arc instance)
        {
            var centerX = FormatMin.Format(instance.Center.X);
            var centerY = FormatMin.Format(instance.Center.Y);
            var centerZ = FormatMin.Format(instance.Center.Z);
            // The ?? guards against FormatMid returning null so the radius slot is never missing.
            // The labels p, r, s and a are all aliases in _syntax.
            var radius = FormatMid.Format(instance.Radius) ?? "";
            var startAngle = FormatMin.Format(instance.StartAngleDegrees) + "°";
            var angle = FormatMin.Format(instance.AngleDegrees) + "°";

            return $"p:({centerX}, {centerY}, {centerZ}) r:{radius} s:{startAngle} a:{angle}";
        }

        public override IEnumerable<string> Constructors
        {
            get { yield return "arc"; }
        }

        /// <summary>
        /// Reads a plain number as degrees, for example "90" gives 90. Otherwise it falls back to
        /// Interpret.Angle and converts that angle to degrees. failure stays null on the number
        /// path, and callers only read it after a false return.
        /// </summary>
        private static bool Degrees(Fragments view, out double degrees, out Result<Angle> failure)
        {
            var degreesParse = Interpret.Number(view);

            if (degreesParse.Success)
            {
                degrees = degreesParse.Value;
                failure = null;
                return true;
            }
            else
                failure = Interpret.Angle(view);

            degrees = failure.Success ? failure.Value.Degrees : 0;
            return failure.Success;
        }

        public override Result<Arc> Parse(
            string constructor,
            string text,
            Pear<Arc>? existing)
        {
            // Starts from the existing arc's value, or from a unit-radius half circle (sweep π) on
            // WorldXY, so unspecified parts keep those values.
            var arc = existing?.Item ?? new Arc(Plane.WorldXY, 1.0, Math.PI);

            if (Interpret.Bind<Arc>(Fragments.Create(text).Reduced.InnerContent, _syntax, out var arguments, out var bindFailure) is false)
                return bindFailure;

            // The current plane is passed to Interpret.Frame along with the plane text.
            var planeFrame = Interpret.Frame(arguments[0].Value, arc.Plane);

            // Each failure is returned together with the arc built so far.
            if (planeFrame.Success is false)
                return planeFrame.WithValue(arc);

            arc.Plane = planeFrame.Value;

            var radius = Interpret.Number(arguments[1].Value);

            if (radius.Success is false)
                return radius.WithValue(arc);

            // A diameter alias halves the value; for example, d 4 gives a radius of 2.
            arc.Radius = arguments[1].Matches("d", "diameter") ? radius.Value * 0.5 : radius.Value;

            // When no start angle is given, the base arc's start angle is kept.
            if (arguments[2] is { })
            {
                if (Degrees(arguments[2].Value, out var startDegrees, out var startFailure) is false)
                    return startFailure.WithValue(arc);

                arc.StartAngleDegrees = startDegrees;
            }

            if (Degrees(arguments[3].Value, out var sweepDegrees, out var sweepFailure) is false)
                return sweepFailure.WithValue(arc);

            // The sweep is clamped to between 1e-6 and 360 degrees, so 400 becomes 360 and 0 or a
            // negative value becomes 1e-6.
            arc.AngleDegrees = sweepDegrees.Clip(1e-6, 360);
            return Result<Arc>.Succeed(arc, text);
        }

        public override BoundingBox BoundingBox(Arc instance)
        {
            return instance.BoundingBox();
        }

        public override BoundingBox TransformBox(Arc instance, Transform transformation)
        {
            return instance.ToNurbsCurve().GetBoundingBox(transformation);
        }

        public override bool Length(Arc instance, out double length)
        {
            if (instance.IsValid)
            {
                length = instance.Length;
                return true;
            }

            length = double.NaN;
            return false;
        }

        public override bool Area(Arc instance, out double area)
        {
            if (instance.IsValid)
            {
                // Only a full circle reports a nonzero area; an open arc succeeds with area 0.
                if (instance.IsCircle)
                    area = Math.PI * instance.Radius * instance.Radius;
                else
                    area = 0;

                return true;
            }

            area = double.NaN;
            return false;
        }

        public override bool Volume(Arc instance, out double volume)
        {
            // A curve has no volume, so this always succeeds with 0.
            volume = 0;
            return true;
        }

        public override bool ClosestPoint(Arc instance, Point3d locus, out Point3d site)
        {
            site = instance.ClosestPoint(locus);
            return site.IsValid;
        }

        public override bool FurthestPoint(Arc instance, Point3d locus, out Point3d site)
        {
            // Works on the full circle: it finds the closest parameter, then steps half a turn to
            // the opposite point. For example, a closest parameter of 0.5 becomes 0.5 + π ≈ 3.64,
            // wrapped into 0..2π.
            var circle = new Circle(instance.Plane, instance.Radius);

            if (circle.ClosestParameter(locus, out var parameter) is false)
            {
                // If the closest parameter cannot be found, it reports failure with the midpoint
                // as a placeholder.
                site = instance.MidPoint;
                return false;
            }

            parameter = Maths.Wrap(parameter + Math.PI, 0, 2 * Math.PI);
            site = circle.PointAt(parameter);

            if (instance.IsCircle)
                return true;

            // For an open arc, the opposite point may lie off the arc, so it is pulled back to the
            // arc's closest point.
            site = instance.ClosestPoint(site);
            return true;
        }

        public override IEnumerable<GeometryBase> ToGeometry(Pear<Arc> pear)
        {
            if (pear.Item.IsValid)
                yield return new ArcCurve(pear.Item);
        }

        public override object Transform(Arc instance, Transform matrix)
        {
            // Because Arc is a struct, transforming this copy leaves instance untouched for the
            // comparisons below.
            var transformed = instance;
            transformed.Transform(matrix);

            // A fourth sample, 30% along the angle domain, is checked alongside start, end and
            // mid. The tolerance is 0.1% of the radius clamped to 1e-8..1e-4, so radius 10 gives
            // 0.01, clamped to 1e-4.
            var t = instance.AngleDomain.ParameterAt(0.3);
            var sampleTolerance = (instance.Radius * 1e-3).Clip(1e-8, 1e-4);

            if (matrix.IsCorrect(instance.StartPoint, transformed.StartPoint, sampleTolerance) &&
                matrix.IsCorrect(instance.EndPoint, transformed.EndPoint, sampleTolerance) &&
                matrix.IsCorrect(instance.MidPoint, transformed.MidPoint, sampleTolerance) &&
                matrix.IsCorrect(instance.PointAt(t), transformed.PointAt(t), sampleTolerance))
            {
                return transformed;
            }

            // When any sample disagrees (for example under shear or non-uniform scale), the arc is
            // returned as a transformed NURBS curve instead. Callers therefore receive either an
            // Arc or a NurbsCurve.
            var nurbsCurve = instance.ToNurbsCurve();
            nurbsCurve.Transform(matrix);

            return nurbsCurve;
        }

        public override object Deform(Arc instance, SpaceMorph morph)
        {
            // Morphs always go through a NURBS curve, so the result is never an Arc.
            var nurbsCurve = instance.ToNurbsCurve();
            morph.Morph(nurbsCurve);
            return nurbsCurve;
        }

        /// <summary>
        /// Replaces the plane with PlaneTypeAssistant's world-aligned plane and shifts the angle
        /// domain by the angle between the old and new x-axes, measured in the aligned plane. On
        /// failure it returns false and aligned equals the input arc.
        /// </summary>
        public static bool AlignArcWithWorld(Arc arc, out Arc aligned)
        {
            aligned = arc;

            if (PlaneTypeAssistant.AlignPlaneWithWorld(arc.Plane, out var alignedPlane))
            {
                var angle = Vector3d.VectorAngle(arc.Plane.XAxis, alignedPlane.XAxis, alignedPlane);
                aligned = new Arc(new Circle(alignedPlane, arc.Radius), arc.AngleDomain - angle);
                return true;
            }

            return false;
        }

        public override bool Pick(Pear<Arc>? existing, out Pear<Arc> pear)
        {
            var getArc = new GetArc();

            // An existing arc's radius is offered as the default.
            if (existing is not null)
                getArc.DefaultRadius = existing.Item.Radius;

            if (getArc.Get(out var arc) is Result.Success)
            {
                // The return value is ignored, because aligned equals the picked arc when
                // alignment fails. Meta from the existing item is carried over.
                AlignArcWithWorld(arc, out var aligned);
                pear = Pear<Arc>.Create(aligned, existing?.Meta);
                return true;
            }

            pear = null;
            return false;
        }
    }
}

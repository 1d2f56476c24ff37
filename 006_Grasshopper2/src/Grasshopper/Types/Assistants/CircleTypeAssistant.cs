/*
 * Lets a plane-and-radius circle take part in the data system. It covers comparing, sorting,
 * describing, text round-trips, saving and loading, geometric queries, transforms and picking a
 * circle in the viewport. Saved data and parsed text both rebuild the circle through the Circle
 * constructor from a plane and a radius. Any operation whose result may stop being a true circle
 * returns a NURBS curve instead. Such operations are non-uniform transforms and space morphs.
 * Validity checks gate the length, area and geometry output, so an invalid circle yields NaN or
 * nothing.
 */
using System.Collections.Generic;
using Grasshopper.Data;
using Grasshopper.Data.Actual;
using Grasshopper.Data.Meta;
using Grasshopper.Extensions;
using Grasshopper.Preview;
using Grasshopper.Types.Assistant;
using GrasshopperIO;
using Prose;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Math = System.Math;

namespace Grasshopper.Types.Assistants
{
    public sealed class CircleTypeAssistant : TypeAssistant<Circle>
    {
        /// <summary>
        /// Keys for the nested record written by Write and required by Read; IoRadiusKey is also
        /// one of the accepted names in ParsePartial.
        /// </summary>
        const string IoPlaneKey = "plane";
        const string IoRadiusKey = "radius";

        public CircleTypeAssistant() : base("Circle")
        {
        }

        /// <summary>
        /// Exact comparison with no tolerance: the radius is checked first, then the whole plane
        /// including its orientation. Two circles that coincide but sit on planes with different X
        /// axes count as different.
        /// </summary>
        public override bool Same(Circle a, Circle b)
        {
            if (!a.Radius.Equals(b.Radius))
                return false;

            return a.Plane.Equals(b.Plane);
        }

        /// <summary>
        /// Orders by circumference, which for a circle is the same order as by radius; position and
        /// orientation play no part.
        /// </summary>
        public override int Sort(Circle a, Circle b)
        {
            return a.Circumference.CompareTo(b.Circumference);
        }

        public override Text Text(Circle instance)
        {
            return Prose.Text.Create("curve length:", instance.Circumference, " start:", instance.PointAt(0), " end:", instance.PointAt(0), " centre:", instance.Center, " normal:", instance.Normal);
        }

        /// <summary>
        /// Circle is a value type, so returning it hands the caller an independent copy.
        /// </summary>
        public override Circle Copy(Circle instance)
        {
            return instance;
        }

        public override void Draw(Pear<Circle> pear, PreviewBag bag)
        {
            bag.AddCurve(pear);
        }

        /// <summary>
        /// Writes into a child writer named by location, so the plane and radius sit under their
        /// own keys inside that record.
        /// </summary>
        public override bool Write(IWriter writer, Name location, Circle instance)
        {
            writer = writer.CreateWriter(location);
            writer.Plane(IoPlaneKey, instance.Plane);
            writer.Number64(IoRadiusKey, instance.Radius);
            return true;
        }

        /// <summary>
        /// Fails without touching the plane or radius values unless the child record exists and
        /// holds both keys. The out value is then the default circle.
        /// </summary>
        public override bool Read(IReader reader, Name location, out Circle instance)
        {
            reader = reader.FindReader(location);
            if (reader == null || !reader.HasItem(IoPlaneKey) || !reader.HasItem(IoRadiusKey))
            {
                instance = default;
                return false;
            }

            var pln = reader.Plane(IoPlaneKey);
            double radius = reader.Number64(IoRadiusKey);
            instance = new Circle(pln, radius);
            return true;
        }

        /// <summary>
        /// Builds a reason only for an invalid circle. The radius checks come first, and a bad
        /// plane is then either appended to that reason or reported alone. If only the radius is at
        /// fault, the message is closed with a full stop.
        /// </summary>
        public override bool Test(Circle instance, out string? invalidReason)
        {
            if (instance.IsValid)
            {
                invalidReason = null;
                return true;
            }

            invalidReason = string.Empty;
            double radius = instance.Radius;
            if (double.IsNaN(radius) || radius.Equals(RhinoMath.UnsetValue))
            {
                invalidReason = "The radius is not a valid number";
            }
            else if (double.IsInfinity(radius)) 
            {
                invalidReason = "The radius is infinite";
            }

            if (!instance.Plane.IsValid)
            {
                if (invalidReason.Length > 0)
                {
                    invalidReason += ", and the plane isn't valid either.";
                }
                else
                {
                    invalidReason = "The circle plane is not valid.";
                }

                return false;
            }

            invalidReason += ".";
            return false;
        }

        public override string? DescribePrimary(Pear<Circle> pear)
        {
            return FormatPartial(pear.Item);
        }

        /// <summary>
        /// A reference id takes precedence, so a referenced invalid circle is described as
        /// "referenced", not "invalid". Valid, unreferenced circles get no secondary text.
        /// </summary>
        public override string? DescribeSecondary(Pear<Circle> pear)
        {
            if (pear.Meta.HasReferenceId())
            {
                return "referenced";
            }

            if (!pear.Item.IsValid)
            {
                return "invalid";
            }

            return null;
        }

        /// <summary>
        /// Produces the "centre:(x, y, z) radius:r" line that ParsePartial reads back. The centre
        /// coordinates use the low-precision formatter and the radius the mid-precision one.
        /// </summary>
        public override string FormatPartial(Circle instance)
        {
            string focusString = _formatLow.Format(instance.Center.X);
            string directrixString = _formatLow.Format(instance.Center.Y);
            string directorString = _formatLow.Format(instance.Center.Z);
            string radiusString = _formatMid.Format(instance.Radius);
            return $"centre:({focusString}, {directrixString}, {directorString}) radius:{radiusString}";
        }

        /// <summary>
        /// Edits an existing circle from key:value text. Any text that is not a key-value pair
        /// fails at once. Keys are matched case-insensitively, and each supported size measure is
        /// converted back to a radius. The plane's orientation is always kept from the existing
        /// circle, and only its origin can change.
        /// </summary>
        public override bool ParsePartial(string text, Circle existing, out Circle instance, out ParseFailure? failure)
        {
            instance = existing;
            Prose.Text.ParseKeyValueLine(text, out string remainder, out var pairs);
            if (!string.IsNullOrWhiteSpace(remainder))
            {
                failure = new ParseFailure($"'{remainder.Trim()}' is not part of valid circle notation.", 0, remainder.Length);
                return false;
            }

            // Both values start from the existing circle, so keys missing from the text keep their
            // current values.
            var center = SingularValue<Point3d>.Create(existing.Plane.Origin);
            var radius = SingularValue<double>.Create(existing.Radius);
            foreach (var thePair in pairs)
            {
                switch (thePair.Key.ToLowerInvariant())
                {
                    case IoRadiusKey:
                    case "r":
                        if (!radius.Assign(thePair, out failure)) return false;
                        break;
                    case "diameter":
                    case "d":
                        if (!radius.Assign(thePair, out failure)) return false;
                        // Diameter to radius: d:10 gives a radius of 5.
                        radius.OverrideValue(radius.Value / 2);
                        break;
                    case "length":
                    case "perimeter":
                    case "circumference":
                    case "l":
                        if (!radius.Assign(thePair, out failure)) return false;
                        // Circumference to radius: l:31.4159 divided by 2π gives a radius of 5.
                        radius.OverrideValue(radius.Value / RhinoMath.TwoPI);
                        break;
                    case "area":
                    case "a":
                        if (!radius.Assign(thePair, out failure)) return false;
                        // Area to radius while keeping the sign: a:78.54 gives sqrt(78.54/π) = 5,
                        // and a:-78.54 gives -5. Taking the absolute value first keeps Sqrt from
                        // returning NaN.
                        radius.OverrideValue(Math.Sign(radius.Value) * Math.Sqrt(Math.Abs(radius.Value) / RhinoMath.Pi));
                        break;
                    case "centre":
                    case "center":
                    case "origin":
                    case "middle":
                    case "c":
                    case "o":
                        if (!center.Assign(thePair, out failure)) return false;
                        break;
                    default:
                        // The failure span runs from the start of the unknown key to the end of
                        // its value, so the whole pair is marked.
                        failure = new ParseFailure($"The '{thePair.Key}' name is not a valid part of circle notation.", thePair.KeyStart, thePair.ValueEnd);
                        return false;
                }
            }

            failure = null;

            var plane = existing.Plane;
            plane.Origin = center.Value;

            instance = new Circle(plane, radius.Value);
            return true;
        }

        public override BoundingBox BoundingBox(Circle instance)
        {
            return instance.BoundingBox;
        }

        /// <summary>
        /// Measures the NURBS form under the transformation, because a transformed circle need not
        /// be a circle and its own box would not apply.
        /// </summary>
        public override BoundingBox TransformBox(Circle instance, Transform transformation)
        {
            var nc = instance.ToNurbsCurve();
            return nc.GetBoundingBox(transformation);
        }

        public override bool Length(Circle instance, out double length)
        {
            if (instance.IsValid)
            {
                length = instance.Circumference;
                return true;
            }

            length = double.NaN;
            return false;
        }

        public override bool Area(Circle instance, out double area)
        {
            if (instance.IsValid)
            {
                area = RhinoMath.Pi * instance.Radius * instance.Radius;
                return true;
            }

            area = double.NaN;
            return false;
        }

        /// <summary>
        /// A planar curve has no volume, so this always succeeds with zero, even for an invalid
        /// circle.
        /// </summary>
        public override bool Volume(Circle instance, out double volume)
        {
            volume = 0;
            return true;
        }

        public override bool ClosestPoint(Circle instance, Point3d locus, out Point3d site)
        {
            site = instance.ClosestPoint(locus);
            return site.IsValid;
        }

        public override bool FurthestPoint(Circle instance, Point3d locus, out Point3d site)
        {
            // If no closest parameter can be found, the start point is returned as a placeholder
            // together with false.
            if (!instance.ClosestParameter(locus, out double t))
            {
                site = instance.PointAt(0);
                return false;
            }

            // Adds half a turn (π) to the closest parameter, and Maths.Wrap brings the result back
            // into 0..2π. The point opposite the closest one is therefore taken.
            t += RhinoMath.Pi;
            t = Maths.Wrap(t, 0, RhinoMath.TwoPI);
            site = instance.PointAt(t);
            return true;
        }

        /// <summary>
        /// An invalid circle yields an empty sequence rather than an ArcCurve.
        /// </summary>
        public override IEnumerable<GeometryBase> ToGeometry(Pear<Circle> pear)
        {
            if (pear.Item.IsValid)
            {
                yield return new ArcCurve(pear.Item);
            }
        }

        /// <summary>
        /// Transforms a copy of the struct and checks whether the result still matches the matrix
        /// at two sample parameters, 0 and 2.0 radians. If it does, the result is returned as a
        /// circle; otherwise the NURBS form is transformed.
        /// </summary>
        public override object Transform(Circle instance, Transform matrix)
        {
            var circle = instance;
            circle.Transform(matrix);
            // The tolerance is a thousandth of the radius, passed through Clip with bounds 1e-8
            // and 1e-4. A radius of 5 gives 0.005 before clipping.
            double clip = (instance.Radius * 0.001).Clip(1e-8, 1e-4);

            if (matrix.IsCorrect(instance.PointAt(0), circle.PointAt(0), clip) &&
                matrix.IsCorrect(instance.PointAt(2.0), circle.PointAt(2.0), clip))
            {
                return circle;
            }

            var nurbsCircle = instance.ToNurbsCurve();
            nurbsCircle.Transform(matrix); // Transformed shear circles become ellipses
            return nurbsCircle;
        }

        /// <summary>
        /// Morphs always go through a NURBS curve, since a space morph can bend the circle into any
        /// shape.
        /// </summary>
        public override object Deform(Circle instance, SpaceMorph morph)
        {
            var nurbsCircle = instance.ToNurbsCurve();
            morph.Morph(nurbsCircle);
            return nurbsCircle;
        }

        /// <summary>
        /// Asks for a circle in radius mode, with the existing radius as the default size when
        /// there is one. The picked circle keeps the existing metadata. A cancelled or failed pick
        /// returns an empty pear and false.
        /// </summary>
        public override bool Pick(Pear<Circle> existing, out Pear<Circle> pear)
        {
            var get = new GetCircle();
            get.InDiameterMode = false;

            if (!existing.IsEmpty)
            {
                get.DefaultSize = existing.Item.Radius;
            }

            if (get.Get(out var circle) == Result.Success)
            {
                pear = new Pear<Circle>(circle, existing.Meta);
                return true;
            }

            pear = Garden.PearEmpty<Circle>();
            return false;
        }
    } 
}

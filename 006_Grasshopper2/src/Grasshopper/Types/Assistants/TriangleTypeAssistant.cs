/*
 * Supplies the general type services for triangles: equality, ordering by area, text and
 * descriptions, validity checks, storage, bounding boxes, measurements, control points, and
 * conversion to Rhino geometry. Geometric results are mostly read straight from the triangle's own
 * properties. Operations that can bend or move the corners freely, such as deforming, return a
 * polyline curve instead of a triangle, while assigning control points builds a new triangle from
 * three positions.
 */
using System;
using System.Collections.Generic;

using Rhino.Geometry;

using Grasshopper.Preview;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Shapes;
using Grasshopper.UI;

using Grasshopper.Data.Meta;

namespace Grasshopper.Types.Assistants
{
    public sealed class TriangleTypeAssistant : TypeAssistant<Triangle>
    {
        public TriangleTypeAssistant()
        : base("Triangle")
        { }

        /// <summary>
        /// Corners are compared in order, so the same triangle with its corners listed in a
        /// different order or direction counts as different.
        /// </summary>
        public override bool Same(Triangle a, Triangle b)
        {
            if (a.A.Equals(b.A) is false) return false;
            if (a.B.Equals(b.B) is false) return false;
            return a.C.Equals(b.C);
        }

        public override int Sort(Triangle a, Triangle b)
        {
            return a.Area.CompareTo(b.Area);
        }

        public override Prose.Text Text(Triangle instance)
        {
            // A closed curve starts and ends at the same point, so A is given for both start and
            // end.
            return Prose.Text.Create
            (
                "curve length:", instance.Perimeter, $" start:", instance.A, " end:", instance.A, " n:", 3
            );
        }

        public override Triangle Copy(Triangle instance)
        {
            return instance;
        }

        public override void Draw(Data.Pear<Triangle> pear, PreviewBag bag)
        {
            bag.AddCurve(pear);
        }

        public override bool Write(GrasshopperIO.IWriter writer, GrasshopperIO.Name location, Triangle instance)
        {
            writer.Storable(location, instance);
            return true;
        }

        public override bool Read(GrasshopperIO.IReader reader, GrasshopperIO.Name location, out Triangle instance)
        {
            instance = reader.Storable<Triangle>(location);
            return true;
        }

        /// <summary>
        /// When every corner is valid but the triangle still fails, the count is 0 and the default
        /// message applies.
        /// </summary>
        public override bool Test(Triangle instance, out string invalidReason)
        {
            if (instance.IsValid)
            {
                invalidReason = null;
                return true;
            }

            int test = 0;
            if (instance.A.IsValid is false) ++test;
            if (instance.B.IsValid is false) ++test;
            if (instance.C.IsValid is false) ++test;

            switch (test)
            {
                case 1:
                    invalidReason = "Triangle has a single invalid corner.";
                    break;
                case 2:
                    invalidReason = "Triangle has two invalid corners.";
                    break;
                case 3:
                    invalidReason = "Triangle has three invalid corners.";
                    break;
                default:
                    invalidReason = "Triangle is invalid for unknown reasons.";
                    break;
            }

            return false;
        }

        public override string DescribePrimary(Data.Pear<Triangle> pear)
        {
            SentenceFormatter sentence = new SentenceFormatter();

            // A degenerate triangle gets no angle or side classification. Otherwise one angle
            // class (right, obtuse or acute) and one side class (equilateral, isosceles or
            // scalene) are added, each chosen by the first test that matches.
            if (pear.Item.IsDegenerate)
            {
                sentence.AddClause("degenerate");
            }
            else
            {
                if (pear.Item.IsRight)
                {
                    sentence.AddClause("right");
                }
                else if (pear.Item.IsObtuse)
                {
                    sentence.AddClause("obtuse");
                }
                else if (pear.Item.IsAcute)
                {
                    sentence.AddClause("acute");
                }

                if (pear.Item.IsEquilateral)
                {
                    sentence.AddClause("equilateral");
                }
                else if (pear.Item.IsIsosceles)
                {
                    sentence.AddClause("isosceles");
                }
                else if (pear.Item.IsScalene)
                {
                    sentence.AddClause("scalene");
                }
            }

            string value = _formatMid.Format(pear.Item.Perimeter);
            // The perimeter is attached to the last clause, so it follows the final adjective, or
            // "degenerate" if that is the only one.
            sentence.AppendToLastClause(" triangle l:" + value);

            return sentence.ToString();
        }

        public override string DescribeSecondary(Data.Pear<Triangle> pear)
        {
            if (pear.Meta.HasReferenceId()) return "reference";
            if (pear.Item.IsValid is false) return "invalid";

            return null;
        }

        public override BoundingBox BoundingBox(Triangle instance)
        {
            if (instance.IsValid)
                return instance.BoundingBox;

            return Rhino.Geometry.BoundingBox.Unset;
        }

        public override BoundingBox TransformBox(Triangle instance, Transform transformation)
        {
            // Transforming the corner points and then boxing them gives a tight box. Transforming
            // the untransformed box would not.
            return new BoundingBox(transformation.TransformList(instance.ToPolyline()));
        }

        public override bool Length(Triangle instance, out double length)
        {
            length = instance.Perimeter;
            return true;
        }

        public override bool Area(Triangle instance, out double area)
        {
            area = instance.Area;
            return true;
        }

        /// <summary>
        /// A planar shape encloses no volume, so zero is a valid answer rather than a failure.
        /// </summary>
        public override bool Volume(Triangle instance, out double volume)
        {
            volume = 0;
            return true;
        }

        public override bool ClosestPoint(Triangle instance, Point3d locus, out Point3d site)
        {
            // Searches the filled interior, so a point above the face projects onto it. The curve
            // assistant's closest parameter uses only the edges.
            site = instance.ClosestPointOnInterior(locus);

            return site.IsValid;
        }

        public override bool FurthestPoint(Triangle instance, Point3d locus, out Point3d site)
        {
            // As with the curve's furthest parameter, the answer is always a corner, and ties
            // favour A, then B.
            double lineSq = instance.A.DistanceToSquared(locus);
            double lenSq = instance.B.DistanceToSquared(locus);
            double extSq = instance.C.DistanceToSquared(locus);

            if (lineSq >= lenSq && lineSq >= extSq)
            {
                site = instance.A;
                return true;
            }

            if (lenSq >= extSq)
            {
                site = instance.B;
                return true;
            }

            site = instance.C;
            return true;
        }

        public override ControlPoint[] ControlPointsExtract(Triangle instance)
        {
            return new ControlPoint[]
            {
                new ControlPoint(instance.A),
                new ControlPoint(instance.B),
                new ControlPoint(instance.C),
            };
        }

        public override Object ControlPointsAssign(Triangle instance, ControlPoint[] points)
        {
            if (points.Length != 3)
            {
                throw new ArgumentException("Triangles always have three control points.");
            }

            // The point order maps directly to corners A, B and C.
            return new Triangle(points[0].Location, points[1].Location, points[2].Location);
        }

        public override IEnumerable<GeometryBase> ToGeometry(Data.Pear<Triangle> pear)
        {
            // An invalid triangle yields no geometry at all.
            if (pear.Item.IsValid)
            {
                yield return new PolylineCurve(pear.Item.ToPolyline());
            }
        }

        public override object Transform(Triangle instance, Transform matrix)
        {
            return instance.Transform(matrix);
        }

        /// <summary>
        /// A space morph can bend straight edges, so the morph works on a polyline curve copy and
        /// returns that curve instead of a triangle.
        /// </summary>
        public override object Deform(Triangle instance, SpaceMorph morph)
        {
            PolylineCurve curve = new PolylineCurve(instance.ToPolyline());
            morph.Morph(curve);
            return curve;
        }
    }
}

/*
 * Finds which of the nine zones around a rectangle a point or curve touches, and outputs their
 * indices 1 to 9. The zones are the rectangle itself plus the eight areas formed by extending its
 * edges. The shape is first mapped into the rectangle's own frame, so the rectangle's X and Y
 * intervals can be compared directly with coordinates. A point is classified once. Any other input
 * is converted to a NURBS curve and cut into spans, and each span is classified through sample
 * points and its extreme points in X and Y. Every hit is recorded in one shared flag array, which
 * is then turned into a sorted index list.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using Rhino.Geometry;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;

namespace IntersectComponents.Regional
{
    /// <summary>
    /// Test in which rectangle nonant regions a shape resides.
    /// </summary>
    [IoId("00000000-dea1-44c1-bb57-c537acd43f9d")]
    [Author("ObleDor")]
    public sealed class RectangleNonant : Component
    {
        /// <summary>
        /// Public default constructor.
        /// </summary>
        public RectangleNonant()
          : base(new Nomen("Rectangle Nonant", "Test in which rectangle nonant regions a shape resides.", "Intersect", "Relation", 1, Rank.Obscure))
        {
        }

        /// <summary>
        /// Public constructor.
        /// </summary>
        public RectangleNonant(IReader reader)
          : base(reader)
        {
        }

        /// <summary>
        /// Provide component inputs.
        /// </summary>
        protected override void AddInputs(InputAdder inputs)
        {
            // The default circle is centred on the rectangle corner (1,1) with radius 0.35, so it
            // straddles that corner and should report zones 1, 3, 4 and 5.
            inputs.AddGeneric("Shape", "Sh", "Point or curve to examine.").Set(new Circle(new Point3d(1, 1, 0), 0.35));
            inputs.AddRectangle("Rectangle", "Rc", "Reference rectangle.").Set(new Rectangle3d(Plane.WorldXY, 1, 1));
        }

        /// <summary>
        /// Describe component outputs.
        /// </summary>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddInteger("Nonant Indices", "Ni", "List of all nonant indices that overlap with the shape.", Access.Twig);
        }

        /// <summary>
        /// Core calculation procedure.
        /// </summary>
        protected override void Process(IDataAccess access)
        {
            access.GetItem<object>(0, out object? input);
            access.GetItem<Rectangle3d>(1, out var rectangle);

            // Ten slots let zone numbers 1 to 9 be used directly as indices; slot 0 is never set
            // and the collection loop below starts at 1.
            bool[] array = new bool[10];
            array.SetAll(false);

            // Maps the rectangle's plane onto world XY, so after transforming, the shape's local X
            // and Y can be tested against the rectangle's intervals.
            var xf = Transform.PlaneToPlane(rectangle.Plane, Plane.WorldXY);

            var dx = rectangle.X;
            var dy = rectangle.Y;
            // Orders each interval so T0 <= T1; without this a rectangle with negative width, such
            // as X = (1, -2), would make every below/above comparison invert. It becomes (-2, 1).
            dx.MakeIncreasing();
            dy.MakeIncreasing();

            if (input is Point3d point)
            {
                // The pattern variable is an unboxed copy, so transforming it leaves the input
                // object untouched.
                point.Transform(xf);
                Nonante(point, dx, dy, array);
            }
            else
            {
                access.VerifyCurveAssistant(input, out var assistant);
                var curve = assistant.ConvertToNurbsCurve(input);
                // A null conversion ends the run with an error and no output.
                if (curve is null)
                {
                    access.AddError("Invalid Data", "Only data which can be converted into NURBS curves can be used in this component.");
                    return;
                }

                curve.Transform(xf);
                // Each NURBS span is a single polynomial piece, so sampling and extreme-point
                // search are done per span rather than over the whole curve.
                for (int i = 0; i < curve.SpanCount; ++i)
                {
                    var span = curve.SpanDomain(i);
                    var sub = curve.Trim(span);
                    if (sub is not null)
                    {
                        Nonante(sub, dx, dy, array);
                        // The trimmed piece exists only for this classification and is released
                        // straight away.
                        sub.Dispose();
                    }
                }
            }

            // Collecting in ascending loop order keeps the output sorted, e.g. flags at 1, 3, 4, 5
            // give [1, 3, 4, 5].
            int[] indices = new int[0];
            for (int i = 1; i < array.Length; ++i)
            {
                if (array[i])
                {
                    indices = indices.Append(i);
                }
            }

            // An empty list means nothing was classified; this is reported as an error and no
            // output is set.
            if (indices.Length == 0)
            {
                access.AddError("Undefined Relation.", "No valid nonant relationship could be determined.");
                return;
            }

            access.SetTwig(0, Garden.TwigFromList(indices));
        }

        /// <summary>
        /// Zone numbering is 1 for inside, then 2 to 9 clockwise from top-left: 2 top-left, 3 top,
        /// 4 top-right, 5 right, 6 bottom-right, 7 bottom, 8 bottom-left, 9 left. The comparisons
        /// are strict, so a point exactly on an edge counts as inside the middle band. For a 0..1
        /// square, (1.5, 0.5) has X &gt; T1 with Y in range and sets zone 5.
        /// </summary>
        private static void Nonante(Point3d point, Interval dx, Interval dy, bool[] array)
        {
            if (point.X < dx.T0)
            {
                if (point.Y < dy.T0)
                    array[8] = true;
                else if (point.Y > dy.T1)
                    array[2] = true;
                else array[9] = true;
            }
            else if (point.X > dx.T1)
            {
                if (point.Y < dy.T0)
                    array[6] = true;
                else if (point.Y > dy.T1)
                    array[4] = true;
                else
                    array[5] = true;
            }
            else
            {
                if (point.Y < dy.T0)
                    array[7] = true;
                else if (point.Y > dy.T1)
                    array[3] = true;
                else
                    array[1] = true;
            }
        }

        /// <summary>
        /// Samples each span with Degree * 50 segments, ends included, so a cubic span gives 151
        /// points. It also adds the span's extreme points along X and Y, which catch bulges into a
        /// zone that fall between samples.
        /// </summary>
        private static void Nonante(Curve span, Interval dx, Interval dy, bool[] array)
        {
            span.DivideByCount(span.Degree * 50, true, out Point3d[] pts);
            foreach (var p in pts)
            {
                Nonante(p, dx, dy, array);
            }
            foreach (double t in span.ExtremeParameters(Vector3d.XAxis))
            {
                Nonante(span.PointAt(t), dx, dy, array);
            }
            foreach (double t in span.ExtremeParameters(Vector3d.YAxis))
            {
                Nonante(span.PointAt(t), dx, dy, array);
            }
        }
    }
}

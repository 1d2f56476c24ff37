/*
 * Maps hyperbolic shapes, read as X and Y coordinates of the hyperboloid model, into a Poincaré
 * disc drawn as a circle in Rhino. Process passes each non-null item of the input twig to Map and
 * assembles the results into the output twig. Map converts points through HyPoint and lines
 * through HyLine, whose classification decides whether the image is a point, a line or an arc.
 * Rectangles and triangles become polylines, which Map converts segment by segment.
 */
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace VectorComponents.Hyperbolic
{
    [IoId("00000000-c8b2-4371-9ae0-96b40af404c0")]
    [Author("ObleDor")]
    public sealed class PoincareDisc : Component
    {
        public PoincareDisc() : base(new Nomen("Poincare Disc", "Map a variety of two-dimensional, hyperbolic shapes into the Poincaré disc.", "Transform", "Hyperbolics")) { }
        public PoincareDisc(GrasshopperIO.IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Shapes", "Sh", "Points, lines and other shapes to map.", Access.Twig, Requirement.MustExist);
            // The default disc is a radius-10 circle on the world XY plane.
            inputs.AddCircle("Disc", "Pd", "Outline of the Poincaré disc.").Set(new Circle(Plane.WorldXY, 10.0));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Shapes", "Sh", "Mapped shapes.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            // Get inputs.
            access.GetITwig(0, out ITwig shapes);
            access.GetItem(1, out Circle disc);

            // Process.
            List<IPear> mapped = new List<IPear>(shapes.ItemCount);

            // Null entries are skipped, so the output can hold fewer items than the input.
            foreach (IPear shape in shapes.NonNullPears)
            {
                // Map returns null for item types it does not handle.
                IPear output = Map(shape, disc);

                mapped.Add(output);
            }

            // Set outputs.
            access.SetTwig(0, Garden.ITwigFromPears(mapped));
        }

        static IPear Map(IPear shape, Circle disc)
        {
            if (shape.Item is Point2d point2d)
            {
                HyPoint hyperbolic = new HyPoint(point2d.X, point2d.Y);
                return Pear.WithItem(shape, hyperbolic.ToPoincareDisc(disc));
            }
            else if (shape.Item is Point3d point3d)
            {
                // Only X and Y are read; the Z coordinate is dropped.
                HyPoint hyperbolic = new HyPoint(point3d.X, point3d.Y);
                return Pear.WithItem(shape, hyperbolic.ToPoincareDisc(disc));
            }
            else if (shape.Item is Line l)
            {
                HyLine hyperbolic = new HyLine(new HyPoint(l.FromX, l.FromY), new HyPoint(l.ToX, l.ToY));

                // A point-like segment maps to the image of its start point; otherwise the
                // matching out value is used.
                switch (hyperbolic.ToPoincareDisc(disc, out var line, out var arc))
                {
                    case PoincareLine.Pointlike:
                        return Pear.WithItem(shape, hyperbolic.A.ToPoincareDisc(disc));
                    case PoincareLine.Linelike:
                        return Pear.WithItem(shape, line);
                    case PoincareLine.Arclike:
                        return Pear.WithItem(shape, arc);
                }
            }
            else if (shape.Item is Rectangle3d rectangle)
            {
                // Rectangles and triangles re-enter Map as polylines and so take the polyline
                // branch.
                return Map(Pear.WithItem(shape, rectangle.ToPolyline()), disc);
            }
            else if (shape.Item is Grasshopper2.Types.Shapes.Triangle triangle)
            {
                return Map(Pear.WithItem(shape, triangle.ToPolyline()), disc);
            }
            else if (shape.Item is Polyline polyline)
            {
                PolyCurve newCurve = new PolyCurve();

                for (int i = 0; i < polyline.SegmentCount; i++)
                {
                    // Segment i runs from vertex i to vertex i + 1, so every vertex is used.
                    HyLine hyperbolic = new HyLine(new HyPoint(polyline[i].X, polyline[i].Y), new HyPoint(polyline[i + 1].X, polyline[i + 1].Y));

                    // Only line-like and arc-like segments are appended; a point-like segment adds
                    // nothing to the curve.
                    switch (hyperbolic.ToPoincareDisc(disc, out var line, out var arc))
                    {
                        case PoincareLine.Linelike:
                            newCurve.Append(line);
                            continue;
                        case PoincareLine.Arclike:
                            newCurve.Append(arc);
                            continue;
                    }
                }

                return Pear.WithItem(shape, newCurve);
            }

            // Unhandled item types, and a line whose classification matches no case, end here.
            return null;
        }
    }
}

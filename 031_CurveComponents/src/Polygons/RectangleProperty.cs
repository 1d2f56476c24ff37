/*
 * Reports one chosen feature of a rectangle, such as a corner, edge, midpoint, area, ratio, plane
 * or domain. Process reads the rectangle and an enum selector and hands both to GetProperty.
 * GetProperty maps each enum value to a point, line, number, plane or interval. It locates points
 * with normalized parameters, where (0,0) is corner A and (1,1) is corner C. The single output is
 * generic, so each result goes out with whatever type GetProperty returned.
 */
using System;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;

namespace CurveComponents.Polygons
{
    /// <summary>
    /// "Rectangle Property" component.
    /// </summary>
    [IoId("00000000-5e05-4649-b3ac-9f09d2faf529")]
    [Author("ObleDor")]
    public sealed class RectangleProperty : Component
    {
        public RectangleProperty()
          : base(new Nomen("Rectangle Property", "Compute a given property of a " +
            "rectangle.", "Curve", "Polygon", 21))
        { }

        public RectangleProperty(IReader reader)
          : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            // The default rectangle is 2 by 4 (X 0 to 2, Y -1 to 3), so Area gives 8, Perimeter 12
            // and Centre the point (1,1,0).
            inputs.AddRectangle("Rectangle", "Rc", "Rectangle to measure.", Access.Item)
                  .Set(new Rectangle3d(Plane.WorldXY, new Interval(0, 2),
                                                      new Interval(-1, 3)));

            inputs.AddEnum("Property", "Pr", "Property to measure.", RecProperty.Centre);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Property", "Pr", "Requested rectangle property. A " +
              "boolean, a number, a point, a line, etc., according to the type of the " +
              "requested property.", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Rectangle3d rec);
            access.GetItem(1, out RecProperty property);
            // Whichever object type GetProperty returns is sent to the generic output as is.
            access.SetItem(0, GetProperty(rec, property));
        }

        /// <summary>
        /// Compute a rectangle property.
        /// </summary>
        private static object? GetProperty(Rectangle3d r, RecProperty property)
        {
            // The rectangle's own plane supplies the Origin, Normal and Plane results.
            var v = r.Plane;

            // The corners come from normalized parameters A (0,0), B (1,0), C (1,1) and D (0,1),
            // so A, B, C, D walk the boundary in order. The edge, diagonal, midpoint and median
            // cases below are built from these same parameter pairs.
            Point3d A() => r.PointAt(0, 0);
            Point3d B() => r.PointAt(1, 0);
            Point3d C() => r.PointAt(1, 1);
            Point3d D() => r.PointAt(0, 1);

            // Any enum value without a case here throws ArgumentException.
            return property switch
            {
                RecProperty.VertexA => A(),
                RecProperty.VertexB => B(),
                RecProperty.VertexC => C(),
                RecProperty.VertexD => D(),

                RecProperty.EdgeAB => new Line(A(), B()),
                RecProperty.EdgeBC => new Line(B(), C()),
                RecProperty.EdgeCD => new Line(C(), D()),
                RecProperty.EdgeDA => new Line(D(), A()),

                RecProperty.DiagonalAC => new Line(A(), C()),
                RecProperty.DiagonalBD => new Line(B(), D()),

                RecProperty.MidAB => r.PointAt(0.5, 0),
                RecProperty.MidBC => r.PointAt(1, 0.5),
                RecProperty.MidCD => r.PointAt(0.5, 1),
                RecProperty.MidDA => r.PointAt(0, 0.5),

                RecProperty.MedianVertical => new Line(r.PointAt(0.5, 0), r.PointAt(0.5, 1)),
                RecProperty.MedianHorizontal => new Line(r.PointAt(0, 0.5), r.PointAt(1, 0.5)),

                RecProperty.Area => r.Area,
                RecProperty.Perimeter => r.Circumference,

                RecProperty.Ratio =>
                        computeRatio(),

                RecProperty.Centre => r.PointAt(0.5, 0.5),

                RecProperty.Origin => v.Origin,
                RecProperty.Normal => v.Normal,
                RecProperty.Plane => v,

                RecProperty.Width => Math.Abs(r.Width),
                RecProperty.Height => Math.Abs(r.Height),
                RecProperty.XDomain => r.X,
                RecProperty.YDomain => r.Y,

                _ => throw new ArgumentException("Unknown rectangle property: " +
                                                  property.ToString()),
            };

            // Width and Height are taken as absolute values because the rectangle's intervals may
            // run in decreasing order.
            double? computeRatio()
            {
                double width = Math.Abs(r.Width);
                double height = Math.Abs(r.Height);
                if (width.NumbersBetween(height) < 16) return 1.0; //We're approximately square, return 1.
                // The ratio is computed after ordering the two sides, so it does not depend on
                // which side lies along the plane's X axis.
                Maths.Sort(ref width, ref height);
                return width / height;
            }
        }
    }
}

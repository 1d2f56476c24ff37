/*
 * Builds a box centred on an input plane: each of the three size inputs is a field sampled once at
 * the plane origin, halved and turned into a symmetric interval along the matching plane axis.
 * AddInputs and AddOutputs fix the parameter order that Process reads and writes by index, so
 * inputs 0 to 3 are plane, width, depth and height.
 */
using System;
using System.Linq;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

using Rhino;
using Rhino.Geometry;

namespace SurfaceComponents.Boxes
{
    /// <summary>
    /// Create a box from a centre plane.
    /// </summary>
    [IoId("00000000-162B-40A5-AABC-CE83488519F8")]
    [Author("ObleDor")]
    public sealed class BoxFromCentre : Component
    {
        /// <summary>
        /// Instance a new <see cref="BoxFromCentre"/> component.
        /// </summary>
        public BoxFromCentre()
          : base(new Nomen("Box From Centre", "Create a box from a centre plane and width, depth and height values.", "Surface", "Primitive"))
        {
        }

        /// <summary>
        /// Instance a new <see cref="BoxFromCentre"/> component.
        /// Used during de-serialisation.
        /// </summary>
        public BoxFromCentre(IReader reader) : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            var plane = inputs.AddPlane("Centre Plane",
              "Pl", "Centre point and orientation of box.");
            plane.Set(Plane.WorldXY);

            var width = inputs.AddField("Width", "W",
              "Width of box along corner plane x-axis.",
              new UiNumber(2, 1m, lower: 0.1m, upper: 100m));

            var depth = inputs.AddField("Depth", "D",
             "Depth of box along corner plane y-axis.",
             new UiNumber(2, 1m, lower: 0.1m, upper: 100m));

            var height = inputs.AddField("Height", "H",
             "Height of box along corner plane z-axis.",
             new UiNumber(2, 1m, lower: 0.1m, upper: 100m));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddBox("Box", "Bx",
              "Box based on corner and dimensions.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Plane plane);

            access.GetItem(1, out Grasshopper2.Types.Fields.Field width);
            access.GetItem(2, out Grasshopper2.Types.Fields.Field depth);
            access.GetItem(3, out Grasshopper2.Types.Fields.Field height);

            // Each field is evaluated only at the plane origin, so a field that varies in space
            // still gives a single size per box. Math.Abs makes a negative sample act like its
            // positive value, and halving gives the half extent; a width sample of 2 gives hw = 1
            // and the x interval [-1, 1].
            double hw = 0.5 * Math.Abs(width.ScalarAt(plane.Origin));
            double hd = 0.5 * Math.Abs(depth.ScalarAt(plane.Origin));
            double hh = 0.5 * Math.Abs(height.ScalarAt(plane.Origin));

            // Intervals that are symmetric about zero put the plane origin at the box centre, with
            // each extent measured along the plane's own axes rather than the world axes.
            var box = new Box(plane,
              new Interval(-hw, +hw),
              new Interval(-hd, +hd),
              new Interval(-hh, +hh)
            );

            access.SetItem(0, box);
        }
    }
}

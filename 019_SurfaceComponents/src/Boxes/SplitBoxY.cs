/*
 * Splits a box into consecutive slabs along its own Y axis, at positions taken from a list of
 * points. Each point is reduced to its coordinate along the box plane's Y axis, duplicates are
 * dropped, and the box's Y interval is split at those values. Every piece keeps the original plane
 * and the X and Z intervals. Without points, the box is passed through as a single piece.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;

using System;
using System.Collections.Generic;
using System.Linq;

namespace SurfaceComponents.Boxes
{
    [IoId("00000000-e11c-47f0-a64b-a325a44df010")]
    [Author("ObleDor")]
    public sealed class SplitBoxY : Component
    {
        #region constructors

        public SplitBoxY() : base(
          new Nomen(
            name: "Split Box Y",
            info: "Split a box into smaller boxes along the y-direction.",
            chapter: "Surface",
            section: "Primitive",
            slot: 11))
        { }
        public SplitBoxY(IReader reader) : base(reader) { }

        #endregion

        #region component methods

        protected override void AddInputs(InputAdder inputs)
        {
            var x = inputs.AddBox("Box", "Bx", "Box to split.");
            x.Set(new Box(Plane.WorldXY, new Interval(0.0, 1.0), new Interval(0.0, 2.0), new Interval(0.0, 0.5)));
            // Twig access gives Process the whole point list at once, and MayBeMissing lets the
            // list be absent.
            var i = inputs.AddPoint("Points", "Pt", "Points at which to split.", Access.Twig, Requirement.MayBeMissing);
            i.Set(new Point3d(0.5, 0.5, 0.5), new Point3d(0.5, 1.0, 0.5));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            var x = outputs.AddBox("Boxes", "Bx", "Split box fragments.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Box box);
            access.GetTwig(1, out Twig<Point3d>? points);

            // A missing input arrives as null and an empty list has ItemCount 0. In both cases the
            // input box comes back unchanged as a one-item list.
            if (points is null || points.ItemCount == 0)
            {
                access.SetTwig(0, new[] { box });
                return;
            }

            // The HashSet drops split values that are exactly equal, so two points at the same Y
            // give one cut.
            var units = new HashSet<double>();
            foreach (var point in points.NonNullItems)
            {
                // The second out value is the point's parameter along the plane's Y axis, which
                // uses the same coordinates as box.Y; the point's x and z are ignored. With the
                // defaults, points (0.5,0.5,0.5) and (0.5,1.0,0.5) yield 0.5 and 1.0 inside Y
                // 0..2.
                box.Plane.ClosestParameter(point, out _, out double distance);
                units.Add(distance);
            }

            var intervals = box.Y.Split(units.ToArray()).Convert(i => new Box(box.Plane, box.X, i, box.Z));
            access.SetTwig(0, intervals);
        }

        #endregion
    }
}

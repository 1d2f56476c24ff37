/*
 * Splits a box into stacked slabs along its own Z axis, at heights taken from a list of points.
 * Each point's signed distance from the box plane becomes a split value, duplicates are dropped,
 * and the Z interval is split at those values. Every piece keeps the original plane and the X and
 * Y intervals. With no points, the box is returned whole as a single piece.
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
    [IoId("00000000-b7f6-4c37-9d1b-71005f0d616a")]
    [Author("ObleDor")]
    public sealed class SplitBoxZ : Component
    {
        #region constructors

        public SplitBoxZ() : base(
          new Nomen(
            name: "Split Box Z",
            info: "Split a box into smaller boxes along the z-direction.",
            chapter: "Surface",
            section: "Primitive",
            slot: 11))
        { }
        public SplitBoxZ(IReader reader) : base(reader) { }

        #endregion

        #region component methods

        protected override void AddInputs(InputAdder inputs)
        {
            var x = inputs.AddBox("Box", "Bx", "Box to split.");
            x.Set(new Box(Plane.WorldXY, new Interval(0.0, 0.5), new Interval(0.0, 0.5), new Interval(0.0, 2.0)));
            var i = inputs.AddPoint("Points", "Pt", "Points at which to split.", Access.Twig, Requirement.MayBeMissing);
            i.Set(new Point3d(0.5, 0.5, 0.5), new Point3d(0.5, 0.5, 1.0));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            var x = outputs.AddBox("Boxes", "Bx", "Split box fragments.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Box box);
            access.GetTwig(1, out Twig<Point3d>? points);

            // A missing input arrives as null and an empty list has zero items. Either way the box
            // is passed through unchanged.
            if (points is null || points.ItemCount == 0)
            {
                access.SetTwig(0, new[] { box });
                return;
            }

            // Heights that are exactly equal collapse into one split value.
            var units = new HashSet<double>();
            foreach (var point in points.NonNullItems)
            {
                // Plane.DistanceTo is signed along the plane normal, which is the Z axis of the
                // box frame. The result is therefore a Z coordinate comparable with box.Z, and
                // points below the plane give negative values. The defaults give 0.5 and 1.0
                // inside Z 0..2.
                var x = box.Plane.DistanceTo(point);
                units.Add(x);
            }

            // Each sub-interval returned by Split becomes a box on the same plane, with only its Z
            // extent changed.
            var intervals = box.Z.Split(units.ToArray()).Convert(i => new Box(box.Plane, box.X, box.Y, i));
            access.SetTwig(0, intervals);
        }

        #endregion
    }
}

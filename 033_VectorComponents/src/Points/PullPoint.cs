/*
 * Moves a point to the closest point on the nearest of a list of shapes. For each item, it looks
 * up the type assistant that matches the item's type and asks it for a closest point. The point,
 * distance and twig index of the nearest valid result are output. Items that cannot be handled are
 * reported as warnings and skipped.
 */
#region Using Directives

using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

#endregion

namespace VectorComponents.Points
{
    [IoId("00000000-801d-43e6-a3e4-2d3bcd04aebb")]
    [Author("LeeT")]
    public sealed class PullPoint : Component
    {
        public PullPoint()
          : base(new Nomen("Pull Point", "Pull a point to the nearest shape.", "Vector", "Point", 4, Rank.Normal)) { }

        public PullPoint(IReader reader)
            : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPoint(nameof(Point), "Pt", "Point to pull.", Access.Item).Set(new Point3d(0.0, 0.0, 0.0));
            inputs.AddGeneric("Shapes", "Sh", "Shapes to consider", Access.Twig).Set(new Circle(new Point3d(-1.0, 0.5, 0.0), 0.6));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPoint(nameof(Point), "Pt", "Pulled points.");
            outputs.AddNumber("Distance", "Dx", "Distance between input point and pulled point.");
            outputs.AddInteger("Index", "Ix", "Index of nearest shape.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Point3d point);

            access.GetITwig(1, out var twg);

            int idx = -1;
            var dist = double.PositiveInfinity;
            var fnd = point;
            for (int i = 0; i < twg.LeafCount; ++i)
            {
                // A null leaf is skipped without a warning.
                var itm = twg[i];
                if (itm is null)
                    continue;

                // The type assistant is looked up from the item's type and supplies the
                // closest-point operation for that shape.
                var typ = TypeAssistantServer.FindByType(itm.Type);
                if (typ is null)
                {
                    access.AddWarning("Unknown Shape Type", $"Input shape at index '{i}' is not of a recognised type.");
                    continue;
                }

                // Unrecognised types, types without closest-point support, failed calls and
                // invalid results each produce their own warning.
                if (!typ.ZupportsClosestPoint)
                {
                    access.AddWarning("Invalid Shape Type", $"Input shape at index '{i}' has no closest-point functionality.");
                    continue;
                }

                if (!typ.ClosestPoint(itm.Item, point, out var proj))
                {
                    access.AddWarning("Failed Pull", $"Closest point operation on input shape '{i}' failed to yield a result.");
                    continue;
                }

                if (!proj.IsValid)
                {
                    access.AddWarning("Invalid Pull", $"Closest point operation on input shape '{i}' yielded an invalid result.");
                    continue;
                }

                // The distance can be non-zero, but it should never be negative.
                var chk = point.DistanceTo(proj);
                // Written as a negated comparison so that a NaN distance is also skipped. Ties
                // keep the earlier index.
                if (!(chk < dist))
                    continue;

                dist = chk;
                fnd = proj;
                idx = i;
            }

            // Will be -1 if no shape could be pulled to
            if (idx < 0)
                return;

            access.SetItem(0, fnd);
            access.SetItem(1, dist);
            access.SetItem(2, idx);
        }
    }
}

/*
 * Reads a plane and a guide point, measures the signed distance of the point from the plane, and
 * flips the plane when the point lies on its negative side, so the point ends up on the side the
 * z-axis points to. An exactly zero distance adds a warning and passes the plane through
 * unchanged. A nonzero distance below the small threshold adds a warning but is still flipped by
 * its sign.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Rhino.Geometry;
using GrasshopperIO;
using Grasshopper2.Doc;
using Grasshopper2.Undo.Actions;

namespace VectorComponents.Planes
{
    [AuthorAttribute("ObleDor")]
    [IoIdAttribute("00000000-1ef7-4da7-b1bc-d1257e828ea8")]
    public sealed class FlickPlane : Component
    {
        public FlickPlane() :
    base(
    new Nomen("Flick Plane"
    , "Flip the direction of a plane so that the given guide point ends up 'above' it."
    , "Vector"
    , "Plane"
    , 5
    , Rank.Obscure
    , null))
        {
        }
        public FlickPlane(IReader reader)
    : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPlane("Plane", "Pl", "Plane to flick.").Set(Plane.WorldXY);
            inputs.AddPoint("Point", "Pt", "Flicking guide.").Set(new Point3d(1.0, 1.0, -1.0));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPlane("Plane", "Pl", "Plane with flipped or swapped axes.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Plane plane);
            access.GetItem(1, out Point3d point);

            // Plane.DistanceTo is signed: positive along the z-axis, negative behind it. With the
            // defaults, WorldXY and (1,1,-1), it gives -1, so the default output is flipped.
            double distance = plane.DistanceTo(point);
            if (distance.Equals(0.0)) {
                access.AddWarning(
                    "The '" + access.NameIn(1) + "' guide point is coincident with the plane.",
                    "Coincident guide points cannot be used to flick the plane.");

                access.SetItem(0, plane);
                return;
            }

            // Only reached for nonzero distances, so this warns and then falls through to the sign
            // test below rather than returning.
            if (Math.Abs(distance) < 1e-32) {
                access.AddWarning(
                    "The '" + access.NameIn(1) + "' guide point is nearly coincident with the plane.",
                    "Nearly coincident guide points cannot be reliably used to flick the plane.");
            }

            if (distance < 0.0) {
                // Flip swaps the x and y axes and reverses z while keeping the origin, which moves
                // the guide point to the positive side.
                plane.Flip();
            }

            access.SetItem(0, plane);
        }
    }
}

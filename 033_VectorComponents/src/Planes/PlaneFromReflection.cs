/*
 * Finds a mirror plane at a given origin so that a ray from the eye reflecting there reaches the
 * target. The unit directions from the origin toward the eye and toward the target are summed, and
 * their bisector becomes the plane normal. This works because a mirror reflects with equal angles
 * on either side of its normal. The second output is the folded path length from eye to origin to
 * target.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Rhino.Geometry;
using GrasshopperIO;
using Grasshopper2.Doc;
using Grasshopper2.Undo.Actions;
using Grasshopper2.Extensions;

namespace VectorComponents.Planes
{
    [AuthorAttribute("ObleDor")]
    [IoIdAttribute("00000000-eb94-4c0c-bfce-524a377cc35d")]
    public sealed class PlaneFromReflection : Component
    {
        public PlaneFromReflection() :
    base(
    new Nomen("Plane From Reflection"
    , "Create a mirror plane for an eye and a target location."
    , "Vector"
    , "Plane"
    , 1
    , Rank.Obscure
    , null))
        {
        }
        public PlaneFromReflection(IReader reader)
    : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPoint("Origin", "Or", "Plane origin point.").Set(new Point3d(3, 3, 0));
            inputs.AddPoint("Eye", "Ey", "Location of eye.").Set(Point3d.Origin);
            inputs.AddPoint("Target", "Tr", "Target point to be visible a the plane origin.").Set(new Point3d(0, 2, 2));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPlane("Plane", "Pl", "Mirror plane showing the target when looked at from the eye location.");
            outputs.AddNumber("Distance", "Di", "Visual distance from eye to target as seen in the reflecting plane.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Point3d origin);
            access.GetItem(1, out Point3d eye);
            access.GetItem(2, out Point3d target);

            access.VerifyNonCoincident(origin, eye, "origin", "eye");
            access.VerifyNonCoincident(origin, target, "origin", "target");

            var ray = eye - origin;
            var vec = target - origin;

            // Unitize returns false for a zero vector, and processing then ends with no outputs
            // set.
            if (!ray.Unitize()) {
                access.AddError("Invalid input", "Eye -> Origin vector is not valid.");
                return;
            }

            if (!vec.Unitize()) {
                access.AddError("Invalid input", "Origin -> Target vector is not valid.");
                return;
            }

            // The sum is zero when the eye and target lie in exactly opposite directions from the
            // origin, so no bisector exists, and that case raises an error below.
            var bi = ray + vec;
            if (!bi.Unitize()) {
                access.AddError("Invalid input", "Eye -> Origin -> Target path is not valid.");
                return;
            }

            // With y as bi cross x, and x perpendicular to bi, the plane's z-axis x cross y points
            // along bi whatever the length of x, so the normal is the bisector.
            var x = bi.CreatePerpendicular();
            var y = Vector3d.CrossProduct(bi, x);
            
            var plane = new Plane(origin, x, y);
            access.SetItem(0, plane);
            // The defaults, origin (3,3,0), eye at the world origin and target (0,2,2), give about
            // 4.243 + 3.742 = 7.984, which is the distance from the eye to the target's mirror
            // image.
            access.SetItem(1, (eye.DistanceTo(origin) + target.DistanceTo(origin)));
        }
    }
}

/*
 * Recognises cylinders and cones in Rhino surfaces and polysurfaces and rebuilds them as Tube
 * values. For a Brep, TryGetSide first picks the single curved face and decides whether it is
 * capped. TryGetTube then fits the axis plane and samples the four domain corners to find the
 * axial extent and end radii. It builds the Tube with a zero wall for open faces or an infinite
 * wall for capped solids, and any failure throws a conversion error.
 */
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Shapes;
using Rhino.Geometry;

namespace Grasshopper2.Types.ConversionMethods;

public class TubeConversions : ConversionRepository
{
    [Merit(Merit.Direct), Explanation("Converts cylindrical and conical surfaces into tubes without wall thickness.")]
    public static void Convert(Surface from, out Tube to)
    {
        if (TryGetTube(from, 0.0, out to))
            return;

        throw CustomError(typeof(Surface), typeof(Tube), "Only surfaces which wrap all the way around a cylinder or cone can be converted into tubes.", null, null);
    }

    [Merit(Merit.Direct), Explanation("Converts cylindrical and conical polysurfaces into solid or shell tubes.")]
    public static void Convert(Brep from, out Tube to)
    {
        // Capped solids pass an infinite wall, and a lone open face passes a wall of zero.
        if (TryGetSide(from, out Surface? side, out bool solid) &&
            TryGetTube(side!, solid ? double.PositiveInfinity : 0.0, out to))
        {
            return;
        }

        throw CustomError(typeof(Brep), typeof(Tube), "Only single cylindrical or conical surfaces, or closed polysurfaces made of one such surface and flat caps, can be converted into tubes.", null, null);
    }

    private static bool TryGetSide(Brep brep, out Surface? side, out bool solid)
    {
        side = null;
        solid = false;

        foreach (BrepFace face in brep.Faces)
        {
            // Planar faces count as caps and are skipped, with the 1e-6 tolerance deciding what is
            // flat.
            if (face.IsPlanar(1e-6))
                continue;

            // A second curved face or a trimmed face rejects the whole Brep.
            if (side is not null || !face.IsSurface)
                return false;

            side = face.UnderlyingSurface();
        }

        if (side is null)
            return false;

        // Any extra face means caps exist, so the Brep must also be closed. A single curved face
        // is accepted open.
        solid = brep.Faces.Count > 1;

        if (solid)
            return brep.IsSolid;

        return true;
    }

    private static bool TryGetTube(Surface surface, double wall, out Tube tube)
    {
        tube = default;
        // The surface must close in at least one parameter direction, or it cannot wrap fully
        // around the axis.
        if (!surface.IsClosed(0) && !surface.IsClosed(1))
            return false;

        Plane plane;
        if (surface.TryGetCylinder(out Cylinder cylinder, 1e-6))
            plane = cylinder.BasePlane;
        else if (surface.TryGetCone(out Cone cone, 1e-6))
            plane = cone.Plane;
        else
            return false;

        Interval u = surface.Domain(0);
        Interval v = surface.Domain(1);

        // One direction wraps around the axis and the other runs along it, so these corners touch
        // both ends whichever way the surface is parameterised.
        Point3d[] points =
        [
            surface.PointAt(u.T0, v.T0), // -u -v
            surface.PointAt(u.T1, v.T0), // +u -v
            surface.PointAt(u.T0, v.T1), // -u +v
            surface.PointAt(u.T1, v.T1), // +u +v
        ];

        // The plane's Z axis has unit length, so ClosestParameter gives the signed distance along
        // the axis from the plane origin.
        Line center = new(plane.Origin, plane.Origin + plane.ZAxis);

        double z0 = double.MaxValue;
        double z1 = double.MinValue;
        double r0 = 0.0;
        double r1 = 0.0;

        // Keeps the lowest and highest axial positions with the radius found at each. For example,
        // cone corners at heights 0 and 5 with distances 2 and 1 give z0 0, r0 2, z1 5 and r1 1.
        foreach (Point3d point in points)
        {
            double length = center.ClosestParameter(point);
            double diameter = center.PointAt(length).DistanceTo(point);

            if (length < z0)
            {
                z0 = length;
                r0 = diameter;
            }

            if (length > z1)
            {
                z1 = length;
                r1 = diameter;
            }
        }

        // A near-zero height means the corners did not span the axis, so no tube is made.
        if (z1 - z0 < 1e-6)
            return false;

        // The origin slides to the lower end, so the tube spans 0 to z1 - z0 along the plane's Z
        // axis.
        plane.Origin = center.PointAt(z0);
        tube = new Tube(plane, z1 - z0, r0, r1, wall);
        return true;
    }
}

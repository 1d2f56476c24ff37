/*
 * Reads a Rhino ViewportInfo into geometry: its target point, its camera direction, a plane
 * through the target, and its world-to-clip transform. It can also return the view frustum as a
 * bounding box, a mesh or a polysurface. The box is fitted in the far plane's orientation, the
 * mesh is built from the eight near and far corners, and the Brep is converted from that mesh.
 */
using System;
using System.Numerics;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Numeric;
using Rhino.DocObjects;
using Rhino.Geometry;
using Plane = Rhino.Geometry.Plane;

namespace Grasshopper2.Types.ConversionMethods;

public class ViewConversions : ConversionRepository
{
    [Merit(Merit.Fair), Explanation("Get the target point of the view.")]
    public static void Convert(ViewportInfo from, out Point3d to)
    {
        to = from.TargetPoint;
    }

    [Merit(Merit.Fair), Explanation("Get the camera direction of the view.")]
    public static void Convert(ViewportInfo from, out Vector3d to)
    {
        to = from.CameraDirection;
    }

    [Merit(Merit.Fair), Explanation("Get the target plane of the view.")]
    public static void Convert(ViewportInfo from, out Plane to)
    {
        // Keeps the near plane's orientation but moves its origin to the target point.
        to = from.FrustumNearPlane;
        to.Origin = from.TargetPoint;
    }

    [Merit(Merit.Strange), Explanation("Extract the projection transformation from world to clip coordinates.")]
    public static void Convert(ViewportInfo from, out Transform to)
    {
        // The result maps world coordinates into clip coordinates.
        to = from.GetXform(CoordinateSystem.World, CoordinateSystem.Clip);
    }

    [Merit(Merit.Strange), Explanation("Create the smallest box containing the view frustum.")]
    public static void Convert(ViewportInfo from, out Box to)
    {
        // The box axes follow the far plane with the origin at the target, so the box is aligned
        // with the view rather than with the world.
        Plane plane = from.FrustumFarPlane;
        plane.Origin = from.TargetPoint;

        double x0 = double.PositiveInfinity;
        double x1 = double.NegativeInfinity;
        double y0 = double.PositiveInfinity;
        double y1 = double.NegativeInfinity;
        double z0 = double.PositiveInfinity;
        double z1 = double.NegativeInfinity;

        // Each corner is expressed in plane coordinates and widens the running minimum and maximum
        // on every axis. The eight corners then give the tightest box in that frame.
        void Grow(Point3d p)
        {
            plane.RemapToPlaneSpace(p, out p);

            x0 = Math.Min(x0, p.X);
            x1 = Math.Max(x1, p.X);

            y0 = Math.Min(y0, p.Y);
            y1 = Math.Max(y1, p.Y);

            z0 = Math.Min(z0, p.Z);
            z1 = Math.Max(z1, p.Z);
        }

        foreach (Point3d p in from.GetNearPlaneCorners())
            Grow(p);
        foreach (Point3d p in from.GetFarPlaneCorners())
            Grow(p);

        to = new Box(plane, new Interval(x0, x1), new Interval(y0, y1), new Interval(z0, z1));
    }

    [Merit(Merit.Strange), Explanation("Create a mesh representing the view frustum.")]
    public static void Convert(ViewportInfo from, out Mesh to)
    {
        Point3d[] near = from.GetNearPlaneCorners();
        Point3d[] far = from.GetFarPlaneCorners();

        to = new Mesh();
        // Near corners take indices 0-3 and far corners 4-7, so vertex i+4 lies behind vertex i.
        to.Vertices.AddVertices(near);
        to.Vertices.AddVertices(far);
        // Six quads form the near cap, the four sides and the far cap. The vertex order within
        // each quad fixes that face's orientation.
        to.Faces.AddFace(0, 1, 3, 2);
        to.Faces.AddFace(4, 0, 2, 6);
        to.Faces.AddFace(5, 1, 0, 4);
        to.Faces.AddFace(7, 3, 1, 5);
        to.Faces.AddFace(6, 2, 3, 7);
        to.Faces.AddFace(4, 5, 7, 6);
        // An angle tolerance of 0 splits every shared edge, so each face gets its own vertices and
        // keeps flat normals.
        to.Unweld(0.0, true);
        to.RebuildNormals();
    }

    [Merit(Merit.Strange), Explanation("Creates a polysurface representing the view frustum.")]
    public static void Convert(ViewportInfo from, out Brep to)
    {
        Convert(from, out Mesh mesh);
        // Each quad of the frustum mesh becomes a face of the polysurface.
        to = Brep.CreateFromMesh(mesh, true);
    }
}

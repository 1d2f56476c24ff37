using System;
using System.Linq;
using System.Threading;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.Types.Shapes;

using GrasshopperIO;

using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Collections;

namespace SurfaceComponents.Spheres
{
    /// <summary>
    /// Create a spherical surface or mesh using one of several predefined methods.
    /// </summary>
    [IoId("00000000-e9e0-4a45-90fc-1564dba27272"), Author("ObleDor")]
    public sealed class SphereExotic : Component
    {
        public SphereExotic()
        : base(
            new Nomen(
                "Sphere Exotic",
                "Create a spherical surface or mesh using one of several predefined methods.",
                "Surface", "Primitive",
                21, Rank.Important))
        { }

        public SphereExotic(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddSphere("Sphere", "Sp", "Sphere to convert into exotic shape.").Set(
                new Sphere(Plane.WorldXY, 2.0));
            inputs.AddInteger("Density", "Dn", "Density of mesh or subd.",
                new UiInteger(3, 1, 60));
            inputs.AddEnum<ExoticSphereType>(
                "Type", "Ty", "Spherical shape type.",
                ExoticSphereType.MeshPoly6);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Sphere", "Sh", "Spherical shape.");
        }

        protected override void Process(IDataAccess access)
        {
            // Inputs.
            access.GetItem(0, out Sphere sphere);
            access.GetItem(1, out int density);
            access.GetItem(2, out ExoticSphereType type);

            // Output.
            switch (type)
            {
                case ExoticSphereType.Sphere:
                    access.SetItem(0, sphere);
                    break;
                case ExoticSphereType.SurfaceRevolution:
                    access.SetItem(0, sphere.ToRevSurface());
                    break;
                case ExoticSphereType.SurfaceRational:
                    access.SetItem(0, sphere.ToNurbsSurface());
                    break;
                case ExoticSphereType.SurfaceSampled:
                    // Density is reused here as the rebuild control point count, so the same
                    // slider drives both meshes and surfaces.
                    access.SetItem(0, SampledNurbs(sphere, density));
                    break;
                case ExoticSphereType.BrepPoly6:
                    access.SetItem(0, Brep.CreateQuadSphere(sphere));
                    break;
                case ExoticSphereType.BrepWedges:
                    access.SetItem(0, Wedges(sphere, density));
                    break;
                case ExoticSphereType.BrepBaseBall:
                    access.SetItem(0, BaseBall(sphere));
                    break;
                case ExoticSphereType.MeshPoly4:
                    access.SetItem(0, MeshPoly4(sphere, density, access.Solution.Token));
                    break;
                case ExoticSphereType.MeshPoly6:
                    access.SetItem(0, MeshPoly6(sphere, density, access.Solution.Token));
                    break;
                case ExoticSphereType.MeshPoly20:
                    access.SetItem(0, MeshPoly20(sphere, density, access.Solution.Token));
                    break;
                case ExoticSphereType.SubDPoly6:
                    // The SubD cage is the cube mesh at the same density, so its face count grows
                    // with the square of density.
                    SubD subd = SubD.CreateFromMesh(MeshPoly6(sphere, density, access.Solution.Token));
                    access.SetItem(0, subd);
                    break;
                default:
                    access.AddError("Unrecognised Type", $"Unrecognised exotic sphere type: {type}");
                    access.AddError("Unrecognised Type", "Sorry, this spherical type hasn't been implemented yet.");
                    break;
            }
        }

        /// <summary>
        /// Create a sampled and rebuilt nurbs surface.
        /// </summary>
        private static NurbsSurface SampledNurbs(Sphere sphere, int density)
        {
            NurbsSurface rational = sphere.ToNurbsSurface();

            // Fewer than four control points cannot carry a degree-3 surface, hence the lower
            // clip. The u direction gets twice the points because it spans the full turn while v
            // spans half.
            int divs = density.Clip(4, 1000);
            return rational.Rebuild(3, 3, 2 * divs, divs);
        }

        /// <summary>
        /// Create a sphere made of two baseball patches.
        /// </summary>
        private static Brep BaseBall(Sphere sphere)
        {
            // The baseball sphere is built at the origin and then mapped onto the equatorial
            // plane, which also places it at the sphere centre.
            Brep brep = Brep.CreateBaseballSphere(Point3d.Origin, sphere.Radius, 0);
            Transform xform = Transform.PlaneToPlane(Plane.WorldXY, sphere.EquatorialPlane);
            brep.Transform(xform);
            return brep;
        }

        /// <summary>
        /// Create a wedged sphere.
        /// </summary>
        private static Brep Wedges(Sphere sphere, int density)
        {
            density = density.Clip(1, 1000);

            // Initialise circle and arc.
            Plane plane = new Plane(
                    sphere.Center,
                    -sphere.EquatorialPlane.ZAxis,
                    sphere.EquatorialPlane.XAxis);
            Circle circle = new Circle(plane, sphere.Radius);
            // A half circle from south to north in a plane containing the axis; revolving it gives
            // each wedge.
            Arc arc = new Arc(circle, new Interval(0, Math.PI));

            // Presumably density+1 evenly spaced angles, giving density wedges; Clip(1, …) ensures
            // at least one wedge, i.e. a full revolution.
            double[] sweep = 0.0.ArrayTo(2 * Math.PI, density);

            // Loop over sweep and append rev surfaces.
            Brep wedges = new Brep();
            for (int i = 0; i < sweep.Length - 1; i++)
            {
                double a = sweep[i];
                double b = sweep[i + 1];

                RevSurface arch = RevSurface.Create(
                    new ArcCurve(arc), new Line(sphere.SouthPole, sphere.NorthPole), a, b);
                wedges.Append(arch.ToBrep());
            }

            return wedges;
        }

        /// <summary>
        /// Create a semi regular triangular mesh (tetrahedron).
        /// </summary>
        private static Mesh MeshPoly4(Sphere sphere, int density, CancellationToken token)
        {
            density = density.Clip(1, 10000);

            // Tetrahedron vertices on unit sphere.
            const double s3 = 0.57735026918962576451;
            Point3d[] vertices =
            {
                new Point3d( s3, s3, s3),
                new Point3d( s3,-s3,-s3),
                new Point3d(-s3, s3,-s3),
                new Point3d(-s3,-s3, s3),
            };

            // Tetrahedron faces - 4 triangles, CW from outside, as subdivision reverses the winding.
            Triangle[] faces =
            {
                new Triangle(vertices[0], vertices[2], vertices[1]),
                new Triangle(vertices[0], vertices[1], vertices[3]),
                new Triangle(vertices[0], vertices[3], vertices[2]),
                new Triangle(vertices[3], vertices[1], vertices[2]),
            };

            Mesh sphere4 = new Mesh();
            foreach (Triangle face in faces)
                SubdivideAndAppend(sphere4, face, density, token);

            // Faces are subdivided separately, so shared edges have duplicate vertices; aligning
            // within 0.001 snaps them together before welding.
            sphere4.Vertices.Align(0.001);
            // Welding at π merges every coincident vertex regardless of crease angle, giving
            // smooth shading; normals are then rebuilt from positions.
            sphere4.Weld(Math.PI);

            // Normals.
            var normals = new Vector3f[sphere4.Vertices.Count];
            for (int i = 0; i < sphere4.Vertices.Count; i++)
            {
                Point3f p = sphere4.Vertices[i];

                Vector3f pos = new Vector3f(p.X, p.Y, p.Z);
                // On a unit sphere centred at the origin, the unitized position is the exact
                // outward normal.
                pos.Unitize();
                normals[i] = pos;
            }
            sphere4.Normals.SetNormals(normals);

            // Scale and transform to equatorial plane.
            sphere4.Transform(
                Transform.PlaneToPlane(Plane.WorldXY, sphere.EquatorialPlane) *
                Transform.Scale(Point3d.Origin, sphere.Radius));

            return sphere4;
        }

        /// <summary>
        /// Create a semi regular quadrangular mesh (cube).
        /// </summary>
        private static Mesh MeshPoly6(Sphere sphere, int density, CancellationToken token)
        {
            density = density.Clip(1, 10000);

            // The box is only a seed; its size does not matter because every vertex is projected
            // onto the unit sphere below.
            Mesh sphere6 = Mesh.CreateFromBox(new BoundingBox(
                new Point3d(-0.6, -0.6, -0.6), new Point3d(0.6, 0.6, 0.6)),
                density, density, density);

            sphere6.Weld(Math.PI);

            // Scale to unit sphere.
            for (int i = 0; i < sphere6.Vertices.Count; i++)
            {
                Point3d pt = sphere6.Vertices.Point3dAt(i);

                Vector3d position = new Vector3d(pt.X, pt.Y, pt.Z);
                position.Unitize();
                sphere6.Vertices.SetVertex(i, new Point3d(position.X, position.Y, position.Z));

                sphere6.Normals.SetNormal(i, position.To3f());

                // Cancellation is polled every hundred vertices to keep the check cheap on large
                // meshes.
                if (i % 100 == 0)
                    token.ThrowIfCancellationRequested();
            }

            // Scale and transform to equatorial plane.
            sphere6.Transform(
                Transform.PlaneToPlane(Plane.WorldXY, sphere.EquatorialPlane) *
                Transform.Scale(Point3d.Origin, sphere.Radius));

            return sphere6;
        }

        /// <summary>
        /// Create a semi regular triangular mesh (icosahedron).
        /// </summary>
        private static Mesh MeshPoly20(Sphere sphere, int density, CancellationToken token)
        {
            density = density.Clip(1, 10000);

            Mesh sphere20 = new Mesh();

            Point3d[] vertices = IcosahedronVertices();
            foreach ((int A, int B, int C) in IcosahedronFaces())
            {
                Triangle face = new Triangle(
                    vertices[A], vertices[B], vertices[C]);
                SubdivideAndAppend(sphere20, face, density, token);
            }

            sphere20.Vertices.Align(0.001);
            sphere20.Weld(Math.PI);

            // Scale and transform to equatorial plane.
            sphere20.Transform(
                Transform.PlaneToPlane(Plane.WorldXY, sphere.EquatorialPlane) *
                Transform.Scale(Point3d.Origin, sphere.Radius));

            return sphere20;
        }

        // ---------------------------------------------------------
        // Unit Icosahedron Faces.
        // ---------------------------------------------------------

        /// <summary>
        /// The vertices of a unit icosahedron.
        /// </summary>
        private static Point3d[] IcosahedronVertices()
        {
            const double phi = 1.6180339887498949; // (1 + sqrt(5)) / 2
            // Normalising (0, 1, φ) puts the twelve corners on the unit sphere.
            double len = Math.Sqrt(1.0 + phi * phi);
            double inv = 1.0 / len;   // 0.5257311
            double invP = phi / len;  // 0.8506508

            return new[]
            {
                new Point3d(0, invP,  inv), new Point3d(0, invP, -inv),
                new Point3d(0, -invP, inv), new Point3d(0, -invP,-inv),
                new Point3d(inv, 0, invP),  new Point3d(-inv, 0, invP),
                new Point3d(inv, 0,-invP),  new Point3d(-inv, 0,-invP),
                new Point3d(invP, inv, 0),  new Point3d(invP, -inv, 0),
                new Point3d(-invP, inv,0),  new Point3d(-invP,-inv, 0)
            };
        }

        /// <summary>
        /// Get the faces of the unit icosahedron.
        /// </summary>
        public static (int, int, int)[] IcosahedronFaces()
        {
            return new[]
            {
                (0,4,5), (0,5,10), (0,10,1), (0,1,8), (0,8,4),
                (4,8,9), (5,4,2), (10,5,11), (1,10,7), (8,1,6),
                (4,9,2), (5,2,11), (10,11,7), (1,7,6), (8,6,9),
                (3,2,9), (3,11,2), (3,7,11), (3,6,7), (3,9,6)
            };
        }

        // ---------------------------------------------------------
        // Geodesic Subdivision
        // ---------------------------------------------------------

        // 1) Helper: Create a "vertex arc" on the unit sphere from a to b.
        private static Arc UnitArc(Point3d a, Point3d b)
        {
            // Coincident endpoints cannot define a three-point arc, so a placeholder circle is
            // returned whose origin is the shared point.
            if (a.EpsilonEquals(b, 1e-8))
            {
                // Degenerate—just define any full circle.
                return new Arc(new Plane(a, Vector3d.XAxis, Vector3d.YAxis), 0, 2 * Math.PI);
            }

            // Mid-point on unit sphere for arc guide.
            var mid = new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
            mid.Unitize();

            return new Arc(a, new Point3d(mid.X, mid.Y, mid.Z), b);
        }

        // 2) Helper: get the point at parameter t in [0..1] along the arc.
        private static Point3d UnitPoint(ref Arc arc, double t)
        {
            // A degenerate arc collapses to its origin, so every sample returns that point.
            if (arc.Radius < 1e-12)
                return arc.Plane.Origin;

            return arc.PointAt(arc.AngleDomain.ParameterAt(t));
        }

        // 3) Subdivide a single unit-sphere triangle `tri` at resolution `density`.
        private static void SubdivideAndAppend(
            Mesh mesh,
            Triangle tri, int density, CancellationToken token)
        {
            // We'll store intermediate unit vertices in a grid:
            // grid[i, j] for i = 0..density, j = 0..density.
            // but only for triangular "wedge" i + j ≤ density
            Point3d[,] grid = new Point3d[density + 1, density + 1];

            // Arcs from A→B and A→C on the unit sphere.
            Arc arcAB = UnitArc(tri.A, tri.B);
            Arc arcAC = UnitArc(tri.A, tri.C);

            // For each step i from 0..density, determine the two endpoints
            // that lie on the unit sphere (via arcAB(t) and arcAC(t)),
            // then form a sub-arc and subdivide it (the "horizontal" scanline).
            double invFull = 1.0 / density;
            for (int i = 0; i <= density; i++)
            {
                // Param for AB and AC
                double tAB = 1.0 - i * invFull;
                // Both edges use the same parameter, so row i sits at equal angular steps from A;
                // row density is vertex A itself, where the row shrinks to one point.
                double tAC = 1.0 - i * invFull;

                // Points on unit sphere
                Point3d pAB = UnitPoint(ref arcAB, tAB);
                Point3d pAC = UnitPoint(ref arcAC, tAC);

                // Create sub-arc between them (still on the unit sphere).
                Arc arcHoriz = UnitArc(pAB, pAC);

                // Fill row i: parameter j from 0..(density - i)
                // We do a normalized approach along that sub-arc.
                // t_j = j/(density - i).
                for (int j = 0; j <= (density - i); j++)
                {
                    // The last row has a single point, so division by zero is avoided by using 0.
                    double tSub = (density - i) > 0 ? (double)j / (density - i) : 0.0;
                    grid[i, j] = UnitPoint(ref arcHoriz, tSub);
                }
            }

            // Now build triangles from the grid (each row i, columns j..(density - i)).
            // Each cell is (i, j), (i+1, j), (i, j+1).

            var meshPositions = new int[density + 1, density + 1];
            for (int i = 0; i <= density; i++)
            {
                token.ThrowIfCancellationRequested();
                for (int j = 0; j <= density - i; j++)
                {
                    // Vertex indices are remembered per grid cell because only the triangular half
                    // of the grid is filled.
                    meshPositions[i, j] = mesh.Vertices.Count;
                    Point3d p = grid[i, j];

                    // Add vertex and normal
                    mesh.Vertices.Add(p);
                    // Grid points are on the unit sphere, so each position doubles as its normal.
                    mesh.Normals.Add(new Vector3f((float)p.X, (float)p.Y, (float)p.Z));
                }
            }

            // Now append triangles:
            for (int i = 0; i < density; i++)
            {
                token.ThrowIfCancellationRequested();
                for (int j = 0; j < density - i; j++)
                {
                    // The triangle (i, j), (i+1, j), (i, j+1):
                    mesh.Faces.AddFace(
                        meshPositions[i, j],
                        meshPositions[i + 1, j],
                        meshPositions[i, j + 1]);

                    // The "sister" triangle (i+1, j), (i+1, j+1), (i, j+1):
                    // exists only if j < density - i - 1
                    if (j < density - i - 1)
                    {
                        mesh.Faces.AddFace(
                            meshPositions[i + 1, j],
                            meshPositions[i + 1, j + 1],
                            meshPositions[i, j + 1]);
                    }
                }
            }
        }
    }
}

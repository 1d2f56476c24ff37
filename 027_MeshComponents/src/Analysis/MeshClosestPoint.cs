/*
 * Projects a point onto a mesh and outputs the closest point, the interpolated normal there, a
 * surface locus and the distance. Process asks RhinoCommon for a MeshPoint and converts it with
 * MeshPointToLocus, which packs the facet index, the sub-triangle and two barycentric weights into
 * a locus. LocusToBarycentric unpacks such a locus into the four corner weights A to D of the
 * facet. Together the two static helpers let other code move between loci and mesh barycentrics.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MeshComponents.Analysis
{
	[IoId("00000000-ab62-45b9-acdc-8dd9871b66ad")]
	[Author("ObleDor")]
    public sealed class MeshClosestPoint : Component
	{
        public MeshClosestPoint()
			: base(new Nomen("Mesh Closest Point", "Find the point on a mesh closest to a given point.", "Mesh", "Analysis", 1, Rank.Important))
		{ }

        public MeshClosestPoint(IReader reader)
			: base(reader)
		{
            // Backwards-compat patch.
            if (Parameters.OutputCount == 3)
                Parameters.AddOutput(CreateDistanceParameter(), 3);
		}

        protected override void AddInputs(InputAdder inputs)
		{
            // Default inputs: a torus mesh and the world origin, so the component shows a result
            // as soon as it is placed.
            Mesh torus_mesh = Mesh.CreateFromTorus(new Torus(new Plane(new Point3d(1, 3, 1), Vector3d.XAxis, Vector3d.ZAxis), 5, 2), 16, 64);
            ((Parameter<Mesh>)inputs.AddMesh("Mesh", "Ms", "Mesh to analyse.")).Set(torus_mesh);
            ((Parameter<Point3d>)inputs.AddPoint("Point", "Pt", "Point to project.")).Set(Point3d.Origin);
		}

		protected override void AddOutputs(OutputAdder outputs)
		{
            outputs.AddPoint("Point", "Cp", "Closest point on mesh.");
            outputs.AddVector("Normal", "Nr", "Interpolated normal at closest point.");
            outputs.AddSurfaceLocus("Locus", "Lc", "Locus of closest point.");
            outputs.Add(CreateDistanceParameter());
		}

        /// <summary>
        /// Builds the Distance output by hand so the constructor and AddOutputs share one
        /// definition and the user name Dx.
        /// </summary>
        private static NumberParameter CreateDistanceParameter()
        {
            var parm = new NumberParameter(new Nomen("Distance", "Distance between input point and closest point."));
            parm.UserName = "Dx";
            return parm;
        }

		protected override void Process(IDataAccess access)
		{
			access.GetItem(0, out Mesh mesh);
			access.GetItem(1, out Point3d point);

			// A maximum distance of 0 places no limit on the search, so any non-empty mesh should
			// yield a point.
			MeshPoint mp = mesh.ClosestMeshPoint(point, 0);
			if (mp is null)
			{
				access.AddError("Failed Projection", "No closest point on the mesh could be found.");
				return;
			}
			// A negative face index means the MeshPoint has no facet to build a locus from, so no
			// outputs are set.
			if (mp.FaceIndex < 0)
			{
				access.AddError("Invalid Projection", "No face index and no barycentric coordinates of the projection could be recovered.");
				return;
			}

            access.SetItem(0, mp.Point);
            // The display anchor metadata ties the normal vector to the closest point rather than
            // to the world origin.
            access.SetPear(1, Garden.Pear(mesh.NormalAt(mp), MetaData.Empty.Add(StandardNames.Display.Anchor, mp.Point)));
            access.SetItem(2, MeshPointToLocus(mp));
            access.SetItem(3, mp.Point.DistanceTo(point));
        }

        /// <summary>
        /// Chooses the sub-triangle code's local index and two of the four barycentric weights in T
        /// as the locus UV. Example: Triangle 'D' with T = {0.2, 0.5, 0.3, 0} gives local index 3
        /// and UV (0.5, 0.3).
        /// </summary>
        public static SurfaceLocus MeshPointToLocus(MeshPoint mp)
        {
            // Normalize triangle code.
            char t = char.ToUpperInvariant(mp.Triangle);

            int localIndex = 0;
            // Fallback centroid weights, kept only when the triangle code matches none of A to D
            // or '\0'.
            double u = 0.33333333333;
            double v = 0.33333333333;

            // '\0' is treated the same as 'A'.
            if (t == 'A' || t == '\0')
            {
                localIndex = 0;
                u = mp.T[0];
                v = mp.T[1];
            }
            else if (t == 'B')
            {
                localIndex = 1;
                u = mp.T[0];
                v = mp.T[2];
            }
            else if (t == 'C')
            {
                localIndex = 2;
                u = mp.T[0];
                v = mp.T[1];
            }
            else if (t == 'D')
            {
                localIndex = 3;
                u = mp.T[1];
                v = mp.T[2];
            }

            return SurfaceLocus.FromMeshFacet(mp.FaceIndex, localIndex, new Point2d(u, v));
        }

        public static bool IsMeshKind(SurfaceLocusKind kind)
        {
            return kind == SurfaceLocusKind.MeshFacet;
        }

        /// <summary>
        /// Inverse of MeshPointToLocus: it rebuilds the third weight as 1 - (u + v) and places the
        /// three weights on the corners of the chosen sub-triangle. Tracing the 'D' example, UV
        /// (0.5, 0.3) with local index 3 gives B = 0.5, C = 0.3 and D = 0.2.
        /// </summary>
        public static (int faceIndex, double A, double B, double C, double D) LocusToBarycentric(SurfaceLocus locus)
        {
            if (!IsMeshKind(locus.Kind))
                throw new ArgumentException("Locus must be a mesh face parameter.");

            if (locus.IndexCount == 0)
                throw new ArgumentException("Locus must have a facet index.");

            double x = locus.UV.X;
            double y = locus.UV.Y;
            double z = 1.0 - (x + y);

            int localIndex = 0;

            // A locus with only a facet index defaults to sub-triangle 0, and a negative local
            // index is clamped to 0.
            if (locus.IndexCount >= 2)
                localIndex = Math.Max(0, locus.IndexAt(1));

            double A = 0.0, B = 0.0, C = 0.0, D = 0.0;

            // A local index above 3 matches no case and leaves all four weights at zero.
            switch (localIndex)
            {
                // Triangle A: local corners A,B,C
                case 0:
                    A = x;
                    B = y;
                    C = z;
                    break;

                // Triangle B: local corners A,C,D
                case 1:
                    A = x;
                    C = y;
                    D = z;
                    break;

                // Triangle C: local corners A,B,D
                case 2:
                    A = x;
                    B = y;
                    D = z;
                    break;

                // Triangle D: local corners B,C,D
                case 3:
                    B = x;
                    C = y;
                    D = z;
                    break;
            }

            return (locus.IndexAt(0), A, B, C, D);
        }
    }
}

/*
 * Finds where a mesh perforates or overlaps itself, using RhinoCommon's GetSelfIntersections with
 * progress reporting and cancellation. The default input is a mesh built from the control net of a
 * twisted ribbon surface made by Build. Any null result arrays are replaced with empty ones before
 * output.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.FileIO;
using Rhino.Geometry;

namespace MeshComponents.Analysis
{
	[IoId("00000000-de39-4b56-ad14-dca7cea515bd")]
	[Author("ObleDor")]
	public sealed class MeshSelfIntersections : Component
	{
		public MeshSelfIntersections()
			: base(new Nomen("Mesh-Self", "Find the areas where a mesh intersects itself.", "Intersect", "Intersection", 10, Rank.Obscure))
		{ }

		public MeshSelfIntersections(IReader reader)
			: base(reader)
		{ }

		protected override void AddInputs(InputAdder inputs)
		{
            ((Parameter<Mesh>)inputs.AddMesh("Mesh", "Ms", "Mesh to evaluate.")).Set(Mesh.CreateFromSurfaceControlNet(Build(2.0, 0.15, 12.409290981679684, 1.5, 0.7, 120)));
		}

        /// <summary>
        /// Samples a helix of the given radius and pitch at parameter u from 0 to end. At each
        /// sample it places two control points at ±half along a direction that rotates by rate·u
        /// around the tangent. The result is a surface that is cubic along the helix and linear
        /// across the ribbon. samples must be at least 2, because u divides by samples - 1.
        /// </summary>
        private static NurbsSurface Build(
            double radius, double pitch,
            double end, double half,
            double rate, int samples)
        {
            var cntr = new Point3d[samples * 2];
            // This is the length of the helix derivative (-r sin u, r cos u, p), so dividing by it
            // makes the tangent a unit vector.
            double invDenom = Math.Sqrt(radius * radius + pitch * pitch);
            for (int i = 0; i < samples; ++i)
            {
                double u = end * i / (samples - 1);
                var center = new Point3d(
                    radius * Math.Cos(u), radius * Math.Sin(u), pitch * u
                );

                var tangent = new Vector3d(
                    -radius * Math.Sin(u) / invDenom,
                    radius * Math.Cos(u) / invDenom,
                    pitch / invDenom
                );

                // The unit vector from the helix point toward the helix axis.
                var radial = new Vector3d(
                    -Math.Cos(u), -Math.Sin(u), 0
                );

                var binormal = Vector3d.CrossProduct(tangent, radial);

                double ang = rate * u;
                // Rotating within the radial–binormal plane gives the ribbon its twist; with rate
                // 0 the ribbon stays radial.
                var perp = radial * Math.Cos(ang) + binormal * Math.Sin(ang);

                var minus = center - half * perp;
                var plus = center + half * perp;

                cntr[i * 2] = minus;
                cntr[i * 2 + 1] = plus;
            }
            // Points are stored in pairs per sample, matching a layout of samples rows by 2
            // columns with degree 3 along u and degree 1 across.
            return NurbsSurface.CreateFromPoints(cntr, samples, 2, 3, 1);
        }

        protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddPolyline("Perforations", "Pf", "Polylines tracking where the mesh perforates itself.", Access.Twig);
            outputs.AddPolyline("Overlaps", "Ov", "Polylines surrounding the self overlapping regions.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
		{
			access.GetItem(0, out Mesh mesh);
            var iscLog = new TextLog();

            // Track progress.
            var progress = new Progress<double>();
            // The reported value is treated as a fraction from 0 to 1 and scaled to a percent.
            progress.ProgressChanged += (_, v) =>
                access.SetProgress((int)(100 * v));

            // Perforations and overlaps are requested, the output mesh is not, and the solution
            // token lets the search be cancelled.
            mesh.GetSelfIntersections(
                1e-6, out Polyline[] perforations,
                true, out Polyline[] overlaps,
                false, out Mesh _, 
                iscLog,
                access.Solution.Token, progress
            );


            // Polylines array may be null and not valid for set
            perforations ??= Array.Empty<Polyline>();
            overlaps ??= Array.Empty<Polyline>();

			access.SetTwig(0, perforations);
            access.SetTwig(1, overlaps);
        }
	}
}

/*
 * Builds a patch mesh from closed boundary curves, optional interior points and optional interior
 * edge curves. BoundarySort picks one outer curve and keeps the other closed curves as holes,
 * using CurveRelation to test whether two curves contain each other. ToPolyline turns the outer
 * curve into the polyline that Mesh.CreatePatch takes. The angle tolerance drives both that
 * conversion and the patch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace MeshComponents.Freeform
{
    [IoId("00000000-f9b2-4f8e-9d53-30a0eece1610")]
    [Author("ObleDor")]
    public sealed class MeshPatch : Component, IPinCushion
    {
        public MeshPatch() : base(new Nomen("Mesh Patch", "Create a mesh out of boundary and hole curves, with optional points.", "Mesh", "Freeform", 3, (Rank)21))
        {
        }

        public MeshPatch(IReader reader) : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddCurve("Curves", "Cr", "Boundary curves for the patch. Curves inside other curves will automatically be treated as hole boundaries.", Access.Twig);
            inputs.AddPoint("Points", "Pt", "Optional additional points for patch.", Access.Twig, Requirement.MayBeMissing);
            inputs.AddCurve("Edges", "Ed", "Optional interior edge constraints for patch.", Access.Twig, Requirement.MayBeMissing);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddMesh("Mesh", "Ms", "Mesh coincident with boundaries, points and edges.");
        }

        /// <summary>
        /// The angular tolerance pin is the only pin offered.
        /// </summary>
        IEnumerable<Guid> IPinCushion.SupportedPins
        {
            get
            {
                yield return AngularTolerancePin.Id;
            }
        }

        protected override void Process(IDataAccess access)
        {
            access.GetITwig(0, out ITwig? icurves);
            access.GetTwig(1, out Twig<Point3d>? ipoints);
            access.GetITwig(2, out ITwig? iedges);
            Angle tolerance = default;
            access.GetTolerance(out tolerance);

            IEnumerable<Curve> curves = CurveBroker.ToRhinoCurves(icurves.NonNullItems);

            // Without any closed curve there is no outer boundary, and no mesh is output.
            if (!BoundarySort(access, curves, out Curve? boundary, out Curve[] holes))
                return;

            var points = ipoints?.NonNullItems ?? new Point3d[0];
            var edges = iedges is null ? new Curve[0] : CurveBroker.ToRhinoCurves(iedges.NonNullItems);

            // The outer curve is approximated with a distance tolerance of 1% of its length; e.g.
            // a boundary 200 units long may deviate by up to 2 units.
            var mesh = Mesh.CreatePatch(ToPolyline(boundary, 0.01 * boundary.GetLength(), tolerance.Radians), tolerance.Radians, null, holes, edges, points, false, 1);
            if (mesh is null)
            {
                access.AddWarning("Patch Failed", "A mesh patch could not be created from the supplied constraints.");
                return;
            }
            mesh.Normals.ComputeNormals();

            access.SetItem(0, mesh);
        }

        private static bool BoundarySort(IDataAccess access, IEnumerable<Curve> boundaries, out Curve? outer, out Curve[] inner)
        {
            outer = null;
            var innerList = new List<Curve>();

            foreach (Curve boundary in boundaries)
            {
                if (boundary is null)
                    continue;

                if (!boundary.IsClosed)
                {
                    access.AddWarning("Open Boundary", "Only closed curves can be valid boundaries.");
                    continue;
                }

                // The first closed curve becomes the outer one until a later curve encloses it.
                if (outer is null)
                {
                    outer = boundary;
                    continue;
                }

                // A later curve that encloses the current outer curve takes its place and demotes
                // it to a hole. All other curves, disjoint and intersecting ones included, are
                // kept as holes. Earlier holes are not compared against a new outer curve.
                switch (CurveRelation(outer, boundary))
                {
                    case RegionContainment.AInsideB:
                        innerList.Add(outer);
                        outer = boundary;
                        break;
                    case RegionContainment.Disjoint:
                    case RegionContainment.BInsideA:
                        innerList.Add(boundary);
                        break;
                    case RegionContainment.MutualIntersection:
                        access.AddWarning("Ambiguous constraints.", "The mesh patch constraints are ambiguous when the boundary curves intersect each other.");
                        innerList.Add(boundary);
                        break;
                }
            }

            inner = innerList.ToArray();
            return outer is not null;
        }

        private static RegionContainment CurveRelation(Curve a, Curve b)
        {
            // The containment relation is tested in a plane fitted through sample points of both
            // curves.
            if (Plane.FitPlaneToPoints(a.SampleSpans(10).Append(b.SampleSpans(10)), out Plane plane) == PlaneFitResult.Failure)
            {
                // When no plane fits, the curve with the smaller bounding-box area counts as the
                // inner one, with no real containment test.
                BoundingBox aa = a.GetBoundingBox(true);
                BoundingBox ba = b.GetBoundingBox(true);

                if (aa.Area < ba.Area)
                    return RegionContainment.AInsideB;

                return RegionContainment.BInsideA;
            }

            return Curve.PlanarClosedCurveRelationship(a, b, plane, 0.01);
        }

        private static Polyline ToPolyline(Curve curve, double absoluteTolerance, double angleTolerance)
        {
            // A curve that already is a polyline is used exactly. Other curves are subdivided with
            // the given tolerances, with no upper limit on segment length.
            if (curve.TryGetPolyline(out Polyline poly))
                return poly;

            curve.ToPolyline(absoluteTolerance, angleTolerance, 0.00001, double.PositiveInfinity).TryGetPolyline(out poly);
            return poly;
        }
    }
}

/*
 * Builds a NURBS surface whose control net is copied straight from the control points of the
 * section curves, so each section becomes one row of the net. Process gathers the curves and
 * settles a degree across the sections. EqualiseCurves then gives every section the same degree
 * and point count. CreatePlanarSurface makes a flat surface of matching size with the first
 * section's knots along U. A final loop writes each section's points into its own V row.
 */
using System;
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace SurfaceComponents.Freeform
{
    [IoId("00000000-ea5e-4c16-beed-f5f02eaa9b78")]
    [Author("ObleDor")]
    public sealed class LoftFromPoints : Component
    {
        public LoftFromPoints() : base(new Nomen("Loft From Points", "Create a surface whose control-points are coincident with the control-points of a set of curves.", "Surface", "Freeform", 5, Rank.Important))
        { }

        public LoftFromPoints(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            // The fixed seed 1 makes the default sample curves come out the same on every run.
            var random = new Random(1);
            Point3d[] Points(double x)
            {
                return new Point3d[]
                {
                    new Point3d(x, -2, random.NextDouble(-1, 1)),
                    new Point3d(x, -1, random.NextDouble(-1, 1)),
                    new Point3d(x, 0, random.NextDouble(-1, 1)),
                    new Point3d(x, 1, random.NextDouble(-1, 1)),
                    new Point3d(x, 2, random.NextDouble(-1, 1))
                };
            }

            // Five degree-3 curves sit at x = -2..2. Each has five points spanning y = -2..2, with
            // a random z between -1 and 1.
            var curves = new[]
            {
                Curve.CreateControlPointCurve(Points(-2), 3),
                Curve.CreateControlPointCurve(Points(-1), 3),
                Curve.CreateControlPointCurve(Points(0), 3),
                Curve.CreateControlPointCurve(Points(1), 3),
                Curve.CreateControlPointCurve(Points(2), 3),
            };

            inputs.AddCurve("Curves", "Cr", "Loft section curves. The lofting works best when all curves have the same degree and the same number of control-points.", Access.Twig).Set(curves);
            inputs.AddInteger("Degree", "Dg", "Optional surface degree across the section curves. If omitted, the surface U and V degrees will be the same.", new UiInteger(3, 1, 11), Access.Item, Requirement.MayBeMissing);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSurface("Loft Surface", "Sf", "Surface whose control-points are coincident with the curve points.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetITwig(0, out var input);
            // A missing degree becomes the sentinel -1, which is replaced below by the highest
            // section degree.
            if (!access.GetItem(1, out int degree))
                degree = -1;

            var curves = CurveBroker.ToRhinoCurves(input.NonNullItems).ToArray();
            curves = curves.RemoveAll(c => c is null);
            if (curves.Length < 2)
            {
                access.AddError("Insufficient Curves", "At least two curves are required for a control-point loft.");
                return;
            }

            if (curves.Length != input.ItemCount)
                access.AddWarning("Invalid Curves", "Invalid or unknown curves has been removed from the loft.");

            // For sections of degree 2 and 3, degreeOut is 3. It is used only when the degree
            // input is missing or not positive.
            var degreeOut = 1;
            foreach (var curve in curves)
                degreeOut = Math.Max(degreeOut, curve.Degree);
            if (degree <= 0)
                degree = degreeOut;

            // Along V there is one control point per section, so the degree must stay below the
            // section count. With three curves the first range is 1..2, and the second range
            // applies the 11 cap.
            access.RectifyDomain(ref degree, (1, curves.Length - 1), "degree");
            access.RectifyDomain(ref degree, (1, 11), "degree");
            var sections = EqualiseCurves(access, curves);

            // After equalising, every section has the maximum degree and the same point count.
            // This makes sections[0] a fit basis for U, and the section count gives countV.
            var surface = CreatePlanarSurface(sections[0], sections[0].Degree, degree, sections.Length);
            // CountU equals the shared section point count and CountV equals the number of
            // sections. v selects a section and u selects a point within it.
            for (var v = 0; v < surface.Points.CountV; v ++)
            {
                for (var u = 0; u < surface.Points.CountU; u ++)
                {
                    var pt = sections[v].Points[u];
                    surface.Points.SetControlPoint(u, v, pt);
                }
            }

            access.SetItem(0, surface);
        }

        /// <summary>
        /// Works in two passes: first degrees are raised to the highest one, then point counts are
        /// raised to the largest. The order matters because Rebuild is given sections[i].Degree, so
        /// it keeps the raised degree. A warning is added for each curve that gets changed.
        /// </summary>
        internal static NurbsCurve[] EqualiseCurves(IDataAccess access, Curve[] curves)
        {
            NurbsCurve[] sections = new NurbsCurve[curves.Length];
            var maxDegree = 1;
            for (var i = 0; i < sections.Length; i ++)
            {
                sections[i] = curves[i].ToNurbsCurve();
                maxDegree = Math.Max(maxDegree, sections[i].Degree);
            }
            for (var i = 0; i < sections.Length; i ++)
            {
                if (sections[i].Degree < maxDegree)
                {
                    access.AddWarning($"The '{access.NameIn(0)}' input contained curves with varying degrees.", $"The degree of at least one section curve was increased.");
                    sections[i].IncreaseDegree(maxDegree);
                }
            }

            // The same variable now holds the largest control-point count, starting from 2.
            maxDegree = 2;
            for (var i = 0; i < curves.Length; i ++)
                maxDegree = Math.Max(maxDegree, sections[i].Points.Count);
            for (var i = 0; i < sections.Length; i ++)
            {
                if (sections[i].Points.Count < maxDegree)
                {
                    access.AddWarning($"The '{access.NameIn(0)}' input contained curves with varying control-points.", $"The control-point count of at least one section curve was increased.");
                    // Rebuild approximates the curve with that many points at its current degree
                    // while keeping end tangents, so its shape may shift slightly.
                    sections[i] = sections[i].Rebuild(maxDegree, sections[i].Degree, preserveTangents: true);
                }
            }

            return sections;
        }

        internal static Rhino.Geometry.NurbsSurface CreatePlanarSurface(NurbsCurve basis, int degreeU, int degreeV, int countV)
        {
            // A unit plane is rebuilt to the requested degrees, with basis.Points.Count points in
            // U and countV in V. Its U knots are then replaced by the basis knots so that the
            // surface matches the curves' parameterisation. The counts agree because the degree
            // and point count are the same: with Rhino's knots = points + degree - 1, five points
            // at degree 3 give 7 knots on both.
            var surf = new PlaneSurface(Plane.WorldXY, new Interval(0.0, 1.0), new Interval(0.0, 1.0)).Rebuild(degreeU, degreeV, basis.Points.Count, countV);
            for (var k = 0; k < basis.Knots.Count; k ++)
                surf.KnotsU[k] = basis.Knots[k];

            return surf;
        }
    }
}

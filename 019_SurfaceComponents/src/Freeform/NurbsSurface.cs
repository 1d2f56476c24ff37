/*
 * Assembles a NURBS surface directly from a flat list of control points, optional weights, a U
 * count and two knot vectors. Process derives the V count from the point count and both degrees
 * from the knot counts, then builds a surface with CreateFromPoints. It overwrites that surface's
 * weights and knots with the inputs. An invalid final surface is reported, yet it is still output.
 */
using System;
using System.Linq;
using Rhino.Geometry;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace SurfaceComponents.Freeform
{
    [IoId("00000000-5524-407c-a190-2c12de4f871a")]
    [Author("ObleDor")]
    [Obsolete]
    public sealed class NurbsSurface : Component
    {
        public NurbsSurface() : base(new Nomen("NURBS Surface (Obsolete)", "Create a NURBS surface out of control points and knot vectors.", "Surface", "Freeform", 1, Rank.Important))
        { }

        public NurbsSurface(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPoint("Control Points", "Cp", "Linear collection of control point locations.", Access.Twig).Set(new Point3d[]
            {
                new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(2, 0, 0), new Point3d(3, 0, 0),
                new Point3d(0, 1, 0.5), new Point3d(1, 1, 0.5), new Point3d(2, 1, 0.2), new Point3d(3, 1, 0.4),
                new Point3d(0, 2, 0), new Point3d(1, 2, 0.2), new Point3d(2, 2, 0.5), new Point3d(3, 2, 0.4)
            });
            // Weights are optional, but when given there must be exactly one per control point.
            inputs.AddNumber("Point Weights", "Cw", "Optional surface control point weights.", Access.Twig, Requirement.MayBeMissing);
            inputs.AddInteger("U Count", "Nu", "Number of points in the surface U direction.", new UiInteger(3, 2, 200));
            inputs.AddNumber("U Knots", "Ku", "Surface U knot vector.", Access.Twig).Set(new double[] { 0, 0, 1, 1 });
            inputs.AddNumber("V Knots", "Kv", "Surface V knot vector.", Access.Twig).Set(new double[] { 0, 0, 0, 1, 1, 1 });
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSurface("NURBS Surface", "Ns", "NURBS surface constructed from the control points and knots.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetTwig(0, out Twig<Point3d> inputA);
            access.GetTwig(1, out Twig<double> inputB);
            access.GetItem(2, out int countU);
            access.GetTwig(3, out Twig<double> inputD);
            access.GetTwig(4, out Twig<double> inputE);

            Point3d[] cp = inputA.NonNullItems.ToArray();
            double[] wt = null;
            if (inputB != null && inputB.LeafCount > 0)
            {
                wt = inputB.NonNullItems.ToArray();
                if (wt.Length != cp.Length)
                {
                    access.AddError("Input mismatch.", "An equal number of points and weights is required.");
                    return;
                }
            }

            access.RectifyDomain(ref countU, (2, 10_000), "U-count");
            // With 12 points and U count 3 this gives V count 4. With 10 points, integer division
            // gives 3, and 3 × 3 = 9 ≠ 10 triggers the error below.
            int countV = cp.Length / countU;
            if (countU * countV != cp.Length)
            {
                access.AddError($"The '{access.NameIn(2)}' input has an invalid value.", "The number of points provided must divide into the 'U Count' without remainder.");
                return;
            }

            double[] ku = inputD.NonNullItems.ToArray();
            double[] kv = inputE.NonNullItems.ToArray();

            // Rhino stores points + degree - 1 knots per direction, so degree = knots - points +
            // 1. The defaults give U: 4 - 3 + 1 = 2 and V: 6 - 4 + 1 = 3.
            int degreeU = 1 + ku.Length - countU;
            int degreeV = 1 + kv.Length - countV;
            if (degreeU <= 0 || degreeV <= 0)
            {
                access.AddError("Insufficient knot values.", "The number of knots may not be smaller than the number of points in the same direction.");
                return;
            }

            // A degree above 11 is refused, which matches the knot-count limit of points + 10 in
            // the message.
            if (degreeU > 11 || degreeV > 11)
            {
                access.AddError("Excessive knot values.", "The number of knots may not be larger than the number of points in the same direction + 10.");
                return;
            }
            // CreateFromPoints computes its own knots, which the loops below replace with the
            // inputs.
            var srf = Rhino.Geometry.NurbsSurface.CreateFromPoints(cp, countU, countV, degreeU, degreeV);
            if (srf == null)
            {
                access.AddError("Invalid inputs.", "These points and knots do not describe a valid NURBS surface.");
                return;
            }
            if (wt != null)
            {
                // Weights fill the net in the same order as the surface stores the points: k runs
                // along V and wraps to the next U row l.
                int k = 0, l = 0;
                for (int i = 0; i < wt.Length; i++)
                {
                    srf.Points.SetWeight(l, k, wt[i]);
                    k++;
                    if (k >= countV)
                    {
                        k = 0;
                        l++;
                    }
                }
            }

            // Because the degrees were derived from the knot counts, the surface has exactly
            // ku.Length U knots and kv.Length V knots, so every index fits.
            for (int i = 0; i < ku.Length; i++)
                srf.KnotsU[i] = ku[i];

            for (int i = 0; i < kv.Length; i++)
                srf.KnotsV[i] = kv[i];

            // IsValid is checked only after the weights and knots are replaced, since those inputs
            // can make the surface invalid.
            if (!srf.IsValid)
                access.AddError("Invalid inputs.", "These points, weights and knots do not describe a valid NURBS surface.");

            access.SetItem(0, srf);
        }
    }
}

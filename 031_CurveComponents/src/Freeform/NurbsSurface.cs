/*
 * Builds a NURBS surface from a flat list of control points, a U count, optional weights and two
 * knot vectors. The V count is the point count divided by the U count. Each direction's degree
 * comes from its knot count as knots minus points plus one, so the knot vectors set the degree.
 * Points are written with U as the outer index and knots are copied straight in. An invalid result
 * still goes to the output after an error is raised.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System.Linq;

namespace CurveComponents.Freeform
{
  [Author("SamK")]
  [IoId("00000000-774D-452F-A3DD-D069639B0869")]
  public sealed class NurbsSurface : Component
  {
    public NurbsSurface()
      : base(new Nomen("NURBS Surface", "Create a NURBS surface out of control points and knot vectors.",
          "Surface", "Freeform", 1, Rank.Normal)) { }

    public NurbsSurface(IReader reader)
      : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // Create some input defaults
      var randomPts = new Point3d[16];
      for (var u = 0; u < 4; u++)
      {
        for (var v = 0; v < 4; v++)
        {
          randomPts[(u * 4) + v] = new Point3d(2 * u, 2 * v, SimplexNoise.Generate(u, v));
        }
      }

      inputs.AddPoint("Control Points", "Cp", "Linear collection of surface control point locations.", Access.Twig)
        .Set(randomPts);
      inputs.AddInteger("U Count", "Nu", "Number of control points in the surface U direction.")
        .Set(4);
      inputs.AddNumber("Point Weights", "Cw", "Optional surface control point weights.", Access.Twig, Requirement.MayBeMissing);
      // Six knots over four points give degree 1 + 6 - 4 = 3.
      inputs.AddNumber("U Knot Vector", "Ku", "Surface knot vector in the U direction.", Access.Twig)
        .Set(0.0, 0.0, 0.0, 1.0, 1.0, 1.0);
      inputs.AddNumber("V Knot Vector", "Kv", "Surface knot vector in the V direction.", Access.Twig)
         .Set(0.0, 0.0, 0.0, 1.0, 1.0, 1.0);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddSurface("NURBS Surface", "Ns", "NURBS surface constructed from control points and knots.");
    }

    protected override void Process(IDataAccess access)
    {
      // Collect input
      access.GetTwig(0, out Twig<Point3d> pTwig);
      access.GetItem(1, out int uCount);
      access.GetTwig(2, out Twig<double> wTwig);
      access.GetTwig(3, out Twig<double> cuTwig);
      access.GetTwig(4, out Twig<double> cvTwig);

      // Process
      var cPts = pTwig.NonNullItems.ToArray();
      // Example: 12 points with a U count of 3 give a V count of 4. With 10 points, integer
      // division gives 3, and 3 * 3 = 9 does not match 10, so an error follows. A U count of zero
      // or less gives a V count of 0.
      var vCount = uCount > 0 ? cPts.Length / uCount : 0;
      if ((uCount * vCount) != cPts.Length)
      {
        access.AddError("Invalid Points", "The number of control points must be exactly divisible by the U Count.");
        return;
      }

      if (uCount < 2)
      {
        access.AddError("Invalid U Count", "The number of control points in the U direction must be at least 2.");
        return;
      }

      if (vCount < 2)
      {
        access.AddError("Invalid V Count", "The number of control points in the V direction must be at least 2.");
        return;
      }

      double[]? weights = null;
      // Supplied weights must match the point count. On a mismatch, weights stays null and the
      // surface is built non-rational. Without weights, every point gets weight 1.
      if (wTwig is not null && wTwig.LeafCount > 0u)
      {
        if (wTwig.ItemCount != cPts.Length)
        {
          access.AddWarning("Input Mismatch", "An equal number of points and weights is required. Weights will be ignored.");
        }
        else
        {
          weights = wTwig.NonNullItems.ToArray();
        }
      }
      else
      {
        weights = ArrayEx.Create(1.0, cPts.Length);
      }

      var cuKnots = cuTwig.NonNullItems.ToArray();
      var cvKnots = cvTwig.NonNullItems.ToArray();
      // Knot count is point count plus degree minus one; for example, 7 knots and 5 points give
      // degree 3.
      var uDegree = 1 + (cuKnots.Length - uCount);
      var vDegree = 1 + (cvKnots.Length - vCount);

      if (uDegree <= 0 || vDegree <= 0)
      {
        access.AddError("Insufficient Knots", "The number of knots may not be smaller than the number of control points.");
        return;
      }

      if (uDegree > 11 || vDegree > 11)
      {
        access.AddError("Excessive Knots", "The number of knots may not be larger than the number of control points + 10.");
        return;
      }

      // Could do degree elevation for poor knot vectors, but really it's better
      // for the user to set this up properly.

      var nSurface = Rhino.Geometry.NurbsSurface.Create(3, weights != null, (uDegree + 1), (vDegree + 1), uCount, vCount);
      var idx = 0;
      for (var u = 0; u < uCount; u++)
      {
        for (var v = 0; v < vCount; v++)
        {
          if (weights is null)
          {
            nSurface.Points.SetPoint(u, v, cPts[idx]);
          }
          else
          {
            nSurface.Points.SetPoint(u, v, cPts[idx], weights[idx]);
          }

          idx++;
        }
      }

      // After the degree checks, each knot array from Create has count + degree - 1 entries, so
      // every input knot maps to one slot.
      for (var i = 0; i < cuKnots.Length; i++)
      {
        nSurface.KnotsU[i] = cuKnots[i];
      }

      for (var i = 0; i < cvKnots.Length; i++)
      {
        nSurface.KnotsV[i] = cvKnots[i];
      }

      if (!nSurface.IsValid)
      {
        access.AddError("Invalid Inputs", "These points, weights and knots do not describe a valid NURBS surface.");
      }

      // Set output
      access.SetItem(0, nSurface);
    }
  }
}

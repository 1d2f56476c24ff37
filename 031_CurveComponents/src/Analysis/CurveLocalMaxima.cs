/*
 * Finds the points where a curve peaks in a given direction. Candidate parameters come from the
 * curve's extreme parameters in that direction. Each candidate is kept only if a local test
 * confirms a maximum rather than a minimum. Height along the direction is measured by projecting
 * curve points onto a line that starts at the origin and runs along the direction.
 */
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CurveComponents.Analysis
{
  [Grasshopper2.Author("MaryK")]
  [GrasshopperIO.IoId("00000000-7EC1-4BD6-B7F7-139104F7042B")]
  public sealed class CurveLocalMaxima : Component
  {
    /// <inheritdoc />
    public CurveLocalMaxima() : base(new Nomen("Curve Local Maxima", "Find all local maxima on a curve in a given direction.", "Curve", "Analysis", 2))
    { }

    /// <inheritdoc />
    public CurveLocalMaxima(GrasshopperIO.IReader reader) : base(reader)
    { }

    /// <inheritdoc />
    protected override void AddInputs(InputAdder inputs)
    {
#pragma warning disable format // @formatter:off
      var crv = Curve.CreateControlPointCurve(new[] {
        new Point3d(-2, 0, -1), new Point3d(-1, 0, 2), new Point3d(0, 0, -2), new Point3d(1, 0, 1), new Point3d(2,0,1), new Point3d(3,0,-1)
      });
#pragma warning restore format // @formatter:on

      inputs.AddCurve("Curve", "Cr", "Curve to examine.").Set(crv);
      inputs.AddVector("Direction", "Dr", "Direction for finding maxima.").Set(Vector3d.ZAxis);
    }

    /// <inheritdoc />
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPoint("Local Maxima", "Lm", "Points at all local maxima.", Access.Twig);
      outputs.AddCurveLocus("Maxima Loci", "Lc", "Loci at all local maxima.", Access.Twig);
    }

    /// <inheritdoc />
    protected override void Process(IDataAccess access)
    {
      access.GetItemWithCurveAssistant(0, out object input, out var assistant);
      access.GetItem(1, out Vector3d dir);
      var crv = assistant.ConvertToRhinoCurve(input);
      if (crv is null)
      {
        access.AddError("Unknown curve type.", "Input data is not a known curve type.");
        return;
      }

      var domain = crv.Domain;

      var axis = new Line(Point3d.Origin, dir);
      // This returns the closest parameter on the line from the origin to origin plus dir, so
      // larger values mean further along dir. It is a relative height, not a distance.
      double metric(double τ) => axis.ClosestParameter(crv.PointAt(τ));

      bool isMaximum(double τ)
      {
        // At an interior parameter with nonzero curvature, a curvature vector pointing against dir
        // means the curve bends downward there, so the point is a maximum.
        if (τ > domain.Min && τ < domain.Max)
        {
          var curvature = crv.CurvatureAt(τ);
          if (!curvature.IsZero)
            return curvature.IsParallelTo(dir, Math.PI / 2) is -1;
        }

        // Endpoints and zero-curvature points fall back to sampling neighbours on both sides.
        var my = metric(τ);
        int cmp = 0;
        for (int i = 1; i < 12; i++)
        {
          // For i = 1 to 11, j runs through 16, 32, … 16384, and each probe lies at least i·1e-6
          // from τ.
          int j = (int)System.Numerics.BigInteger.Pow(2, i + 3);
          double t = Math.Max(τ.Next(j), τ + i * 1E-6);

          // Probes outside the domain are skipped. Each higher neighbour subtracts one, and each
          // lower or equal neighbour adds one.
          if (t <= domain.Max)
            cmp += metric(t) > my ? -1 : 1;

          t = Math.Min(τ.Prev(j), τ - i * 1E-6);
          if (t >= domain.Min)
            cmp += metric(t) > my ? -1 : 1;
        }

        // A point is a maximum if higher neighbours do not outnumber the rest. With all 22 probes
        // in range, 11 higher and 11 lower still gives 0 and passes.
        return cmp >= 0;
      }

      // These parameters include minima as well as maxima, hence the isMaximum filter below.
      double[] ts = crv.ExtremeParameters(dir);
      // On a closed curve that starts with the seam, the seam is kept once, at the start, and only
      // if the curve also falls away towards the end; the copy at the end is dropped.
      if (crv.IsClosed && ts[0].Equals(domain.Min))
      {
        if (!isMaximum(domain.Max))
          ts = ts.RemoveAt(0);
        ts = ts.RemoveAt(ts.Length - 1);
      }

      var maxima = new List<Point3d>(ts.Length);
      var maximaLoci = new List<CurveLocus>(ts.Length);
      for (int i = 0; i < ts.Length; i++)
      {
        if (isMaximum(ts[i]))
        {
          maxima.Add(crv.PointAt(ts[i]));
          // The double converts implicitly to a CurveLocus, so the loci carry the converted
          // curve's parameters.
          maximaLoci.Add(ts[i]);
        }
      }

      access.SetTwig(0, maxima.ToArray());
      access.SetTwig(1, maximaLoci.ToArray());
    }
  }
}

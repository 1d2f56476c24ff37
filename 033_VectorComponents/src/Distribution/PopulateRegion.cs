/*
 * Spreads a requested number of points inside a region by sampling the region's outer bounding box
 * with the chosen algorithm, scaling the samples about the box centre and keeping those the region
 * contains. The scale factor is found by bisection so that the kept count matches the requested
 * count. If the samples turn out too sparse, the sample count is raised by 25% and the search
 * starts over. Kept points are in the region's own plane coordinates and are mapped to world space
 * at the end.
 */
using System;
using System.Collections.Generic;

using GrasshopperIO;
using Rhino.Geometry;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;

using Region = Grasshopper2.Types.Shapes.Region;

namespace VectorComponents.Distribution
{
  [IoId("00000000-ca93-4481-8cae-55c263d88096")]
  [Author("ObleDor")]
  public sealed class PopulateRegion : Component
  {

    #region Structors

    public PopulateRegion() : base(new Nomen("Populate Region", "Generate a two-dimensional distribution of points using different sampling algorithms.", "Vector", "Spread", 11, Rank.Normal)) { }
    public PopulateRegion(IReader reader) : base(reader) { }

    #endregion

    #region Options

    protected override void AddInputs(InputAdder inputs)
    {
      // Builds the default boundary: twelve points at 30° steps whose radius alternates between 2
      // and 3, closed by repeating the first point, then interpolated periodically into a wavy
      // star outline on World XY.
      Point3d[] points = new Point3d[13];
      for (int i = 0; i < points.Length - 1; i++)
      {
        int radius = i % 2 == 0 ? 2 : 3;
        var pt = new Point3d(radius * Math.Cos(Math.PI * 2 * i / 12d), radius * Math.Sin(Math.PI * 2 * i / 12d), 0);
        points[i] = pt;
      }
      points[12] = points[0];
      var curve = Curve.CreateInterpolatedCurve(points, 3, CurveKnotStyle.ChordSquareRootPeriodic);
      var rgn = Region.CreateFromCurves(Plane.WorldXY, curve);

      inputs.AddRegion("Region", "Rg", "Distribution boundary.", Access.Item).Set(rgn);
      inputs.AddInteger("Point Count", "Pc", "The number of points to generate.", new UiInteger(500, 1, 1000));
      inputs.AddEnum<NoiseType2D>("Algorithm", "Al", "Algorithm used to determine point set distribution", NoiseType2D.BlueNoiseOrderedThreshold);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPoint("Points", "Pt", "Point distribution within region.", Access.Twig);
    }

    #endregion

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Region region);
      access.GetItem(1, out int count);
      access.GetItem(2, out NoiseType2D algorithm);

      access.RectifyNonNegative(ref count, "count");

      // A zero count ends here with an empty twig, before the division by count's area ratio
      // below.
      if (count <= 0) { access.SetTwig(0, Garden.TwigEmpty<Point3d>()); return; }

      // Starts at opposite infinities so the first outer loop's bounds replace them.
      double u0 = double.PositiveInfinity; double v0 = double.PositiveInfinity;
      double u1 = double.NegativeInfinity; double v1 = double.NegativeInfinity;

      for (int i = 0; i < region.OuterCount; i++)
      {
        var (u, v) = region.OuterBounds(i);
        u0 = Math.Min(u0, u.Min); u1 = Math.Max(u1, u.Max); // determine region bounding box
        v0 = Math.Min(v0, v.Min); v1 = Math.Max(v1, v.Max);
      }

      double totalArea = (u1 - u0) * (v1 - v0); // determine area for generating too many points
      double effectiveSurfaceArea = region.OuterArea - region.InnerArea; // area for point distribution
      // Scales the count up by box area over usable area, since samples fill the whole box but
      // only part lands inside. Example: box 10×10 = 100, usable area 50, count 500 gives
      // 1.5·100·500/50 = 1500 samples.
      int initialPointCount = (int)(1.5 * totalArea * count / effectiveSurfaceArea); // generate initial distribution with 150% point count

      Point3d[] rawPoints = null;
      List<Point2d> filteredPoints;
      while (true)
      {
        switch (algorithm)
        {
          case NoiseType2D.WhiteNoise:
            rawPoints = PopulateRectangle.WhiteNoise(initialPointCount, new Interval(u0, u1), new Interval(v0, v1));
            break;

          case NoiseType2D.CalamineBlue:
            rawPoints = PopulateRectangle.LightBlueNoise(initialPointCount, new Interval(u0, u1), new Interval(v0, v1), 1);
            break;

          case NoiseType2D.MazarineBlue:
            rawPoints = PopulateRectangle.LightBlueNoise(initialPointCount, new Interval(u0, u1), new Interval(v0, v1), 3);
            break;

          case NoiseType2D.BlueNoiseOrderedThreshold:
            rawPoints = PopulateRectangle.BlueNoise(initialPointCount, new Interval(u0, u1), new Interval(v0, v1), true);
            break;

          case NoiseType2D.BlueNoiseStep:
            rawPoints = PopulateRectangle.BlueNoise(initialPointCount, new Interval(u0, u1), new Interval(v0, v1), false);
            break;

          case NoiseType2D.VanDerCorput:
            rawPoints = PopulateRectangle.VanDerCorputNoise(initialPointCount, new Interval(u0, u1), new Interval(v0, v1));
            break;

          case NoiseType2D.Fibonacci:
            rawPoints = PopulateRectangle.FibonacciHarmony(initialPointCount, new Interval(u0, u1), new Interval(v0, v1));
            break;

          case NoiseType2D.Hexagonal:
            rawPoints = PopulateRectangle.HexagonalHarmony(initialPointCount, new Interval(u0, u1), new Interval(v0, v1));
            break;
        }

        filteredPoints = new List<Point2d>(count);
        // Samples are scaled about this centre; a smaller factor squeezes them inward so more fall
        // inside the region.
        var uc = (u0 + u1) / 2d; var vc = (v0 + v1) / 2d; // square center point
        // The bisection range for the scale factor, so the first try is factor 1 (the unscaled
        // samples).
        var lowerBound = 0.0d; var upperBound = 2.0d;
        var regenerate = false;

        for (int i = 1; i <= 32; i++) // enough bisection iterations to determine an appropriate scale value
        {
          access.Solution.Token.ThrowIfCancellationRequested();

          filteredPoints.Clear();
          var interpolant = (lowerBound + upperBound) / 2.0d;

          for (int k = 0; k < rawPoints.Length; k++) // only include points that are contained within the boundary
          {
            var pt = rawPoints[k]; var u = uc + interpolant * (pt.X - uc); var v = vc + interpolant * (pt.Y - vc);
            var filtered = new Point2d(u, v);

            if (region.ContainsFast(filtered))
            {
              access.Solution.Token.ThrowIfCancellationRequested();

              filteredPoints.Add(filtered);

              // One point too many means the factor is too small; the pass stops early and the
              // lower bound moves up.
              if (filteredPoints.Count > count)
              {
                lowerBound = interpolant;
                break;
              }
            }
          }

          if (filteredPoints.Count == count) break; // found correct interpolant

          // Too few points means the factor is too large, so the upper bound moves down.
          if (filteredPoints.Count < count)
          {
            upperBound = interpolant;

            // If the next factor would be 1 or less, the samples would have to shrink inside the
            // box to reach the count, so more samples are generated instead. Example: first try at
            // 1 falls short, upper becomes 1, next midpoint 0.5, so regenerate.
            if ((lowerBound + upperBound) / 2.0d <= 1.0d)
            {
              initialPointCount = (int)(initialPointCount * 1.25); // generate extra initial points for accuracy 
              regenerate = true;
              break;
            }
          }
        }

        // Without an exact match after 32 passes, whatever the last pass collected is what gets
        // output.
        if (!regenerate) break;
      }

      var pts = new List<Point3d>(filteredPoints.Count);

      for (int i = 0; i < filteredPoints.Count; i++)
      {
        var hit = filteredPoints[i].To3d();
        hit.Transform(region.PlaneToWorld3);
        pts.Add(hit);
      }

      access.SetTwig(0, Garden.TwigFromList(pts));
    }
  }
}

/*
 * Scatters pseudo-random points around a plane's origin in polar coordinates. Radii come from a
 * supplied continuous distribution, and angles are uniform over a full turn. The radii use the
 * input engine. The angles use a second generator with the same algorithm, seeded with the bitwise
 * complement of that seed, so they draw from a different seed. Each point is placed in the plane's
 * own coordinates.
 */
#region Headers

using System;

using Rhino.Geometry;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.Types.Random;

using GrasshopperIO;

#endregion

namespace MathsComponents.Random;

/// <summary>
///   <para>This component generates random points using two-dimensional polar coordinates.</para>
/// </summary>
[IoId("00000000-6c70-4baf-9c45-aa75a4d0be5d"), Author("ObleDor")]
public sealed class RandomPolarPoints : Component
{
  /// <summary>
  ///   Public constructor, used by Grasshopper for deserialization.
  /// </summary>
  public RandomPolarPoints()
    : base(new Nomen("Random Polar Points", "Generate a cloud of random points using two-dimensional polar coordinates.", "Maths", "Random", 2,
      Rank.Normal))
  {
  }

  /// <inheritdoc />
  public RandomPolarPoints(IReader reader) : base(reader) { }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddInteger("Count", "N", "Number of points to generate.",
      new UiInteger(100, 1, 1000));
    inputs.AddPlane("Plane", "Pl", "Base coordinate plane.")
      .Set(Plane.WorldXY);
    inputs.AddContinuous("Radial Distribution", "Rd", "Continuous distribution of point radial coordinates.")
      .Set(ContinuousDistribution.CreateTriangular(0.8, 1, 2));
    inputs.AddRandom();
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddPoint("Random Points", "Pt", "Pseudo-random point cloud.", Access.Twig);
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    _ = access.GetItem(0, out int n);
    _ = access.GetItem(1, out Plane pl);
    _ = access.GetItem(2, out ContinuousDistribution rd);
    _ = access.GetItem(3, out Grasshopper2.Types.Random.RandomEngine re);

    access.RectifyNonNegative(ref n, "n");
    if (n <= 0)
    {
      access.SetTwig(0, Garden.TwigEmpty<Point3d>());
      return;
    }

    // ~re.Seed flips every bit of the seed, so seed 5 becomes −6. This gives the angle stream its
    // own seed while keeping the same algorithm.
    System.Random rnd = new Grasshopper2.Types.Random.RandomEngine(re.Algorithm, ~re.Seed).CreateInstance();
    // One radius is drawn per point from the original engine, and index i pairs rSamples[i] with
    // the i-th angle.
    double[] rSamples = rd.CreateSamplingConsistent(re, n);

    var pts = new Point3d[n];
    for (int i = 0; i < n; i++)
    {
      // NextDouble lies in [0, 1), so th covers [0, 2π).
      double th = Math.Tau * rnd.NextDouble();
      // Plane coordinates are (r·cos θ, r·sin θ), so r = 1 and θ = π/2 give the point one unit
      // along the plane's Y axis.
      pts[i] = pl.PointAt(rSamples[i] * Maths.Cos(th), rSamples[i] * Maths.Sin(th));
    }

    access.SetTwig(0, pts);
  }
}

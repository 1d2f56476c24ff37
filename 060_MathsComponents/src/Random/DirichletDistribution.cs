/*
 * Fills a triangle with pseudo-random points drawn from a two-dimensional Dirichlet sampling.
 * Process reads the count, the triangle, three alpha weights and the random engine, and clamps the
 * count and the alphas. It samples points in a local two-dimensional frame and maps that frame
 * onto the triangle with one Rhino transform. All points go out as a single twig. A count of zero
 * or less ends early with an empty twig.
 */
#region Headers

using System;
using System.Collections.Generic;

using Rhino.Geometry;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Random;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;

using GrasshopperIO;

#endregion

namespace MathsComponents.Random;

/// <summary>
///   <para>This component fills a triangle with a point cloud representing the general Dirichlet distribution.</para>
/// </summary>
[IoId("00000000-7123-46a0-b749-958e87c742b9"), Author("ObleDor")]
public sealed class DirichletDistribution : Component
{
  /// <summary>
  ///   Public constructor, used by Grasshopper for deserialization.
  /// </summary>
  public DirichletDistribution()
    : base(new Nomen("Dirichlet Distribution", "Generate a two-dimensional Dirichlet distribution of points within a triangle.", "Maths", "Random", 1,
      Rank.Normal))
  {
  }

  /// <inheritdoc />
  public DirichletDistribution(IReader reader) : base(reader) { }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    // The count slider spans 1 to 1000, but Process still clamps wired-in values itself.
    inputs.AddInteger("Count", "N", "Number of points to generate.",
      new UiInteger(100, 1, 1000));
    inputs.AddTriangle("Triangle", "Tr", "Triangle to cover with random points.")
      .Set(new Triangle(new Point3d(-1, -1, 0), new Point3d(1, -1, 0), new Point3d(0, 1, 0)));
    // Each alpha slider spans 0 to 1, the same domain that Process later clamps to.
    inputs.AddNumber("Alpha 1", "A1", "First Dirichlet alpha parameter.",
      new UiNumber(3, 0.5M, 0.0M, 1.0M));
    inputs.AddNumber("Alpha 2", "A2", "Second Dirichlet alpha parameter.",
      new UiNumber(3, 0.5M, 0.0M, 1.0M));
    inputs.AddNumber("Alpha 3", "A3", "Third Dirichlet alpha parameter.",
      new UiNumber(3, 0.5M, 0.0M, 1.0M));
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
    // The success flags of each GetItem are discarded, so the clamping below is what keeps the
    // values in range.
    _ = access.GetItem(0, out int n);
    _ = access.GetItem(1, out Triangle tr);
    _ = access.GetItem(2, out double alpha1);
    _ = access.GetItem(3, out double alpha2);
    _ = access.GetItem(4, out double alpha3);
    _ = access.GetItem(5, out Grasshopper2.Types.Random.RandomEngine re);

    access.RectifyNonNegative(ref n, "n");
    access.RectifyDomain(ref alpha1, new ValueTuple<double, double>(0, 1), "alpha 1");
    access.RectifyDomain(ref alpha2, new ValueTuple<double, double>(0, 1), "alpha 2");
    access.RectifyDomain(ref alpha3, new ValueTuple<double, double>(0, 1), "alpha 3");
    // An error is reported only when all three alphas are practically zero; a single alpha above
    // 1e-7 is enough to avoid it.
    if (alpha1 < 1e-7 && alpha2 < 1e-7 && alpha3 < 1e-7)
      access.AddError("Invalid Alphas", "At least a single alpha must be significantly different from zero.");

    if (n <= 0)
    {
      access.SetTwig(0, Garden.TwigEmpty<Point3d>());
      return;
    }

    // The samples come back as 2D points in a local frame and are lifted to 3D with To3d before
    // being transformed.
    Point3d[] pts = ContinuousDistribution.CreateDirichlet2DSampling(n,
      new ValueTuple<double, double, double>(alpha1, alpha2, alpha3), re.CreateInstance()).Convert(p => p.To3d());

    var vx = tr.B - tr.A;
    var vy = tr.C - tr.A;
    // The product is translation times change of basis, so the basis change applies first. It
    // takes a local (u, v, 0) to u·(B−A) + v·(C−A), and the translation then adds A, so (0,0),
    // (1,0) and (0,1) land on A, B and C.
    Transform tf = Transform.Translation(tr.A - Point3d.Origin)
                   * Transform.ChangeBasis(vx, vy, Vector3d.CrossProduct(vx, vy), Vector3d.XAxis, Vector3d.YAxis,
                     Vector3d.ZAxis);
    // For a triangle with A=(0,0,0), B=(1,0,0) and C=(0,1,0) the transform is the identity, and
    // the points are kept as sampled.
    if (!tf.IsIdentity)
      pts = tf.TransformList(pts);

    access.SetTwig(0, pts);
  }
}

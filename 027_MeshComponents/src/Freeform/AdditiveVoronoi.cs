/*
 * Builds a 2D additively weighted Voronoi diagram: each seed point is paired with a weight sampled
 * from a scalar field at that point, and the surviving sites and weights go to
 * WeightedVoronoiUtil.Solve along with the optional plane and boundary. The default inputs are a
 * Poisson-disc point set inside a 10 by 10 square and a simplex scalar field. Process reads the
 * inputs and drops null, rejected or badly weighted points. For each point it keeps, it records
 * the index of the point's original leaf, so results can be mapped back to the input.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GrasshopperIO;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Data;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Rhino.Display;
using Rhino.Geometry;
using Eto.Forms;
using System.Diagnostics;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Random;
using Grasshopper2.UI;

namespace MeshComponents.Freeform;

[IoId("00000000-825d-4fb8-b3c4-7f96b9792507")]
[Author("ObleDor")]
public sealed class AdditiveVoronoi : ModularComponent, IPinCushion
{
  public AdditiveVoronoi() : base(new Nomen("Additive Voronoi", "Construct the 2D Voronoi diagram of points, with additive weights taken from a field.", "Intersect", "Region", 100, Rank.Normal, null)) { }
  public AdditiveVoronoi(IReader reader) : base(reader) { }
  protected override void AddInputs(ModularInputAdder inputs)
  {
    var poisson = new Grasshopper2.Maths.PseudoRandom.PoissonSetup(new Rhino.Geometry.Point2d(-5.0, -5.0), new Rhino.Geometry.Point2d(5.0, 5.0), 2.0);
    var points = Grasshopper2.Maths.PseudoRandom.Poisson2D(RandomEngine.Default.CreateInstance(), poisson).Convert(p => p.To3d());
    var weightField = new SimplexScalarField(0.0, 3.0, 3.0);
    inputs.RegularAdder.AddPoint("Points", "Pt", "Seed points for each cell region.", Access.Twig).Set(points);
    inputs.AddHiddenPlane("Plane", "Pl", "Optional plane override. If omitted, either the boundary or the best fit plane is used.", "Space", OpenColor.Blue5, Access.Item, Requirement.MayBeMissing);
    inputs.AddHiddenRectangle("Boundary", "Bn", "Optional boundary rectangle. If omitted, the points' bounding box is used.", "Space", OpenColor.Blue6, Access.Item, Requirement.MayBeMissing);
    inputs.RegularAdder.AddField("Weights", "Wa", "Scalar field from which the additive weights are sampled.").Set(weightField);
  }
  protected override void AddOutputs(ModularOutputAdder outputs)
  {
    WeightedVoronoiUtil.AddOutputs(outputs);
  }

  /// <summary>
  /// Offers the absolute tolerance pin as the only pin this component accepts.
  /// </summary>
  IEnumerable<Guid> IPinCushion.SupportedPins
  {
    get
    {
      yield return AbsoluteTolerancePin.Id;
    }
  }

  protected override void Process(IDataAccess access)
  {
    access.GetTwig<Rhino.Geometry.Point3d>(0, out var points);
    // An empty point twig produces no output at all, so Solve is never called with zero sites.
    if (points.ItemCount == 0) return;
    // GetSpace fills in the optional plane and boundary; when it returns false, the solve is
    // abandoned.
    if (!WeightedVoronoiUtil.GetSpace(access, out bool hasPlane, out var plane, out bool hasBoundary, out var boundary))
      return;
    access.GetItem(3, out Grasshopper2.Types.Fields.Field weights);
    // The three arrays run in parallel. They start at the non-null item count and are shrunk to
    // validCount once filtering is done.
    var outputIndices = new int[points.ItemCount];
    var sites = new Rhino.Geometry.Point3d[outputIndices.Length];
    var additives = new double[outputIndices.Length];
    int validCount = 0;
    for (int i = 0; i < points.LeafCount; i++)
    {
      if (points.NullAt(i)) continue;
      var p = points.ItemAt(i);
      if (!WeightedVoronoiUtil.VerifyPoint(access, p))
        continue;
      double additive = weights.ScalarAt(p);
      if (!WeightedVoronoiUtil.VerifyAdditiveWeight(access, additive))
        continue;
      // outputIndices stores the original leaf index, not the compacted one: for leaves [A, null,
      // B] it becomes [0, 2] while sites becomes [A, B].
      outputIndices[validCount] = i;
      sites[validCount] = p;
      additives[validCount] = additive;
      validCount++;
    }
    Array.Resize(ref outputIndices, validCount);
    Array.Resize(ref sites, validCount);
    Array.Resize(ref additives, validCount);
    // The last argument tells Solve whether output 1 is currently visible.
    WeightedVoronoiUtil.Solve(access, points, outputIndices, sites, additives, null, 0.0, hasPlane, plane, hasBoundary, boundary, ModularOutputs.IsVisible(1));
  }
}

/*
 * Builds a multipipe SubD around a network of curves, with a radius given at chosen points and
 * interpolated elsewhere. Process reads the inputs in slot order and calls PairNodesWithRadii to
 * match points to positive radii. It then cleans up the spacing and cube values, turns the curve
 * items into valid Rhino curves, and passes everything to MultipipeMethods.Create. If there are no
 * usable nodes, no usable curves, or Create returns null, the component reports an error and sets
 * no output.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;

namespace SurfaceComponents.SubDs
{
  [IoId("00000000-6c04-4f9a-b1d7-3e5a0d2b7c48")]
  [Author("Contributor1")]
  public sealed class MultipipeVariable : Component
  {
    public MultipipeVariable () : base(new Nomen("Varying Multipipe", "Create a multipipe with varying radii from a set of curves.", "Surface", "SubD",
      2, Rank.Hidden, "Multipipe Variable"))
    {
    }


    public MultipipeVariable (IReader reader) : base(reader)
    {
    }


    protected override void AddInputs (InputAdder inputs)
    {
      // Default network of twelve lines: an 8 by 8 square at z = 0, four posts of heights 4, 6, 8
      // and 6, and a loop joining the post tops. The default radius points (0,0,0) and (8,8,8) are
      // two of its corners.
      var dragonfruit = new object[]
      {
        new Line(0, 0, 0, 8, 0, 0), new Line(8, 0, 0, 8, 8, 0), new Line(8, 8, 0, 0, 8, 0), new Line(0, 8, 0, 0, 0, 0),
        new Line(0, 0, 0, 0, 0, 4), new Line(8, 0, 0, 8, 0, 6), new Line(8, 8, 0, 8, 8, 8), new Line(0, 8, 0, 0, 8, 6),
        new Line(0, 0, 4, 8, 0, 6), new Line(8, 0, 6, 8, 8, 8), new Line(8, 8, 8, 0, 8, 6), new Line(0, 8, 6, 0, 0, 4),
      };

      inputs.AddCurve("Curves", "Cs", "The curve network to pipe.", Access.Twig).Set(dragonfruit);
      inputs.AddPoint("Radius Points", "Rp", "Locations where a radius is specified. Radii across all unspecified nodes are interpolated.", Access.Twig)
        .Set(new[] { new Point3d(0, 0, 0), new Point3d(8, 8, 8) });
      inputs.AddNumber("Radii", "Rd", "Radius of multipipe surface at each of the radius nodes.", Access.Twig).Set(new[] { 1.0, 0.2 });
      inputs.AddNumber("Bulge", "Bg",
        "Radius multiplier along the connecting pipes. Factors below 1.0 pinch, values above 1.0 bulge.", new UiNumber(2, 1m, 0m, 5m));
      inputs.AddNumber("Transition", "Tr",
        "Size of the transition from a node into its pipes, as a factor of the node radius. Zero omits the transition section entirely, leading to a smoother result.", new UiNumber(2, 1m, 0m, 10m));
      inputs.AddNumber("Segment Spacing", "Sp",
        "Optional approximate spacing of loops along each connecting pipe. If not specified, no additional edge loops are added.", Access.Item, Requirement.MayBeMissing);
      inputs.AddAngle("Kink Angle", "Ka", "Maximum angle between consecutive segments along curves and across nodes.")
        .Set(new[] { Angle.FromDegrees(30) });
      inputs.AddNumber("Cube Insertion", "Cu",
        "Tendency to fit a cube at near-orthogonal nodes, from `0 = never` to `1 = most often`.", new UiNumber(2, 0m, 0m, 1m));
      inputs.AddEnum("Caps", "Cp", "Pipe capping option.", MultipipeCapType.Flat);
    }


    protected override void AddOutputs (OutputAdder outputs)
    {
      outputs.AddSurface("Multipipe", "Mp", "The multipipe subdivision surface.");
    }


    protected override void Process (IDataAccess access)
    {
      access.GetITwig(index: 0, out var curveTwig);
      access.GetTwig(index: 1, out Twig<Point3d> nodeTwig);
      access.GetTwig(index: 2, out Twig<double> radiusTwig);
      access.GetItem(index: 3, out double bulge);
      access.GetItem(index: 4, out double tr);
      // GetItem's result records whether a spacing was supplied, because the input is optional.
      bool useSegmentSpacing = access.GetItem(index: 5, out double segSp);
      access.GetItem(index: 6, out Angle kinkAngle);
      access.GetItem(index: 7, out double cubeInsertion);
      access.GetItem(index: 8, out MultipipeCapType caps);

      // Run this before the curves are read, so a missing radius stops the component before any
      // curve conversion.
      PairNodesWithRadii(access, nodeTwig, radiusTwig, out var nodes, out var radii);

      if (nodes.Length == 0)
      {
        access.AddError("Insufficient Nodes", "At least one valid node and radius pair is needed.");
        return;
      }

      // The negated test also catches NaN, since any comparison with NaN is false.
      if (useSegmentSpacing && !(segSp > 0.0))
      {
        access.AddWarning("Invalid Spacing", "Segment spacing must be a positive number. No additional edge loops were added.");
        segSp = 0.0;
      }

      // Out-of-range values are clamped rather than rejected: for example, 1.4 becomes 1.0, -0.2
      // becomes 0.0, and NaN becomes 0.0.
      if (double.IsNaN(cubeInsertion) || cubeInsertion < 0 || cubeInsertion > 1)
      {
        access.AddWarning("Invalid Cube Insertion", "Cube insertion must be a value between zero and one, and was clamped to that range.");
        cubeInsertion = double.IsNaN(cubeInsertion) ? 0.0 : Math.Min(1.0, Math.Max(0.0, cubeInsertion));
      }

      var curves = new List<Curve>(curveTwig.ItemCount);

      // Null items are already skipped by NonNullItems. Items that fail conversion or are invalid
      // get a warning each and are left out, so the list holds only valid curves.
      foreach (var item in curveTwig.NonNullItems)
      {
        var crv = CurveBroker.ToRhinoCurve(item);

        if (crv is null || !crv.IsValid)
        {
          access.AddWarning("Invalid Curve", "An input value could not be converted to a valid curve and was omitted.");
          continue;
        }

        curves.Add(crv);
      }

      if (curves.Count == 0)
      {
        access.AddError("Insufficient Curves", "At least one curve is needed to create a multipipe.");
        return;
      }

      var result = MultipipeMethods.Create(curves, nodes, radii, tr, bulge, segSp, kinkAngle, cubeInsertion, caps);

      if (result is null)
      {
        access.AddError("Multipipe Failure", "A multipipe could not be created from these curves.");
        return;
      }

      access.SetItem(0, result);
    }


    /// Pairs each radius node with the radius at the same index. A shorter radius list holds its last value for any 
    /// remaining nodes, while a surplus radius list is simply ignored.
    private static void PairNodesWithRadii
    (
      IDataAccess access,
      Twig<Point3d> nodeTwig,
      Twig<double> radiusTwig,
      out Point3d[] nodes,
      out double[] radii
    )
    {
      // Start with empty arrays so the out values are set even on the early return. Empty arrays
      // make Process report "Insufficient Nodes".
      nodes = Array.Empty<Point3d>();
      radii = Array.Empty<double>();

      // With no radii, Math.Min below would give index -1, so return before the loop.
      if (radiusTwig.LeafCount == 0)
        return;

      var pairedNodes = new List<Point3d>(nodeTwig.LeafCount);
      var pairedRadii = new List<double>(nodeTwig.LeafCount);
      var invalid = false;

      // Example: with 3 nodes and radii [1.0, 0.2], the indices used are min(0,1)=0, min(1,1)=1
      // and min(2,1)=1, so the radii are 1.0, 0.2 and 0.2.
      for (var i = 0; i < nodeTwig.LeafCount; i++)
      {
        var node = nodeTwig[i];
        var radius = radiusTwig[Math.Min(i, radiusTwig.LeafCount - 1)];

        // A bad pair drops its node and its radius together, so the two output arrays stay aligned
        // by index.
        if (node is null || radius is null || double.IsNaN(radius.Item) || radius.Item <= 0)
        {
          invalid = true;
          continue;
        }

        pairedNodes.Add(node.Item);
        pairedRadii.Add(radius.Item);
      }

      if (invalid)
        access.AddWarning("Invalid Radius", "Nodes without a positive radius were omitted.");

      if (radiusTwig.LeafCount > nodeTwig.LeafCount)
        access.AddRemark("Surplus Radii", "There are more radii than radius nodes, the surplus radii were ignored.");

      nodes = pairedNodes.ToArray();
      radii = pairedRadii.ToArray();
    }
  }
}

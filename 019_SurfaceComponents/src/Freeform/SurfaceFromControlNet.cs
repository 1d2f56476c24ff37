/*
 * Builds a NURBS surface from a graph whose nodes carry integer U and V attributes and an optional
 * W weight. Process sorts the indexed nodes into a dictionary keyed by (v, u) and counts skipped
 * and duplicate nodes for warnings. It refuses any grid that is not a full rectangle starting at
 * index zero. For a full grid it sizes a surface with degrees capped at 3, copies node locations
 * into the control points, then fills each knot vector from the matching optional input, vetted by
 * Knots, or uniformly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Graphs;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
namespace SurfaceComponents.Freeform;

[Author("ObleDor")]
[IoId("00000000-3aa1-4488-8f76-83d6dc3bf3f9")]
public sealed class SurfaceFromControlNet : Component
{
  public SurfaceFromControlNet()
    : base(new Nomen("Surface From Control Net", "Create a NURBS surface from a control net and knot vectors.", "Surface", "Freeform", 0, Rank.Normal))
  {
  }

  public SurfaceFromControlNet(IReader reader)
    : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    // Item access with MustExist lets Process read the graph without checking the result of
    // GetItem.
    inputs.AddGraph("Control Net", "Cn", "Graph representing the control net of the surface. The graph nodes must have correct [u] and [v] indices in their attributes.", Access.Item, Requirement.MustExist);
    // Twig access delivers the whole number list at once, which Knots reads as a single knot
    // vector.
    inputs.AddNumber("Knots U", "Ku", "Optional knot vector in the surface U direction. If omitted, a uniform knot vector for degree=3 will be supplemented.", Access.Twig, Requirement.MayBeMissing);
    inputs.AddNumber("Knots V", "Kv", "Optional knot vector in the surface V direction. If omitted, a uniform knot vector for degree=3 will be supplemented.", Access.Twig, Requirement.MayBeMissing);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddSurface("NURBS Surface", "Sf", "NURBS surface from the control net and knot vectors.", Access.Item);
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem<Graph>(0, out var graph);
    // Each cell keeps the node and its attributes; the first node seen for a cell wins.
    Dictionary<RC, (Node, MetaData)> grid = new();
    // Starting at -1 lets the first indexed node set the maxima through Math.Max.
    int maxU = -1;
    int maxV = -1;
    int duplicates = 0;
    int unindexed = 0;
    // Set as soon as any node has a W attribute other than 1.0, for example W = 0.5; a missing W
    // or W = 1.0 leaves it false.
    bool rational = false;
    foreach ((Node Src, MetaData Attrs) entry in graph.Nodes.ForwardsWithAttributes)
    {
      Node node;
      MetaData attributes;
      (node, attributes) = entry;
      int u = 0;
      // A missing attribute becomes -1, and the u >= 0 test below also treats stored negative
      // values as unindexed.
      if (!attributes.Get<int>((MetaName) "U", out u))
        u = -1;
      int v = 0;
      if (!attributes.Get<int>((MetaName) "V", out v))
        v = -1;
      double weight = 0.0;
      if (attributes.Get<double>((MetaName) "W", out weight) && weight != 1.0)
        rational = true;
      if (u >= 0 && v >= 0)
      {
        // The key order (v, u) must match the lookup in the fill loop.
        RC key = new (v, u);
        // A repeated cell is only counted, so the later node changes neither the grid nor the
        // maxima.
        if (grid.ContainsKey(key))
        {
          ++duplicates;
        }
        else
        {
          grid.Add(key, entry);
          maxU = Math.Max(maxU, u);
          maxV = Math.Max(maxV, v);
        }
      }
      else
        ++unindexed;
    }
    if (unindexed != 0)
    {
      if (unindexed == 1)
        access.AddWarning($"The '{access.NameIn(0)}' input graph contains a non-indexed node.", "Graph nodes without valid 'U' and 'V' attributes will be skipped when creating a NURBS surface.");
      else
        access.AddWarning($"The '{access.NameIn(0)}' input graph contains {unindexed} non-indexed nodes.", "Graph nodes without valid 'U' and 'V' attributes will be skipped when creating a NURBS surface.");
    }
    if (duplicates != 0)
    {
      if (duplicates == 1)
        access.AddWarning($"The '{access.NameIn(0)}' input contains a duplicate [uv] node.", "Graph nodes with duplicate [uv] indices will be ignored.");
      else
        access.AddWarning($"The '{access.NameIn(0)}' input contains duplicate [uv] nodes.", "Graph nodes with duplicate [uv] indices will be ignored.");
    }
    // Keys are unique and lie within [0, maxU] x [0, maxV], so the count equals the product only
    // when every cell is filled; for maxU = 3 and maxV = 2, 11 nodes fail against 12 cells.
    if (grid.Count != (maxU + 1) * (maxV + 1))
    {
      access.AddError($"The '{access.NameIn(0)}' input contains an incomplete rectangular node grid.", "NURBS surfaces can only be constructed from fully filled out UV grids.");
    }
    else
    {
      // Null comes back when the input is absent or rejected, and the uniform knots below are then
      // used.
      double[] knotsU = SurfaceFromControlNet.Knots(access, 1, maxU);
      double[] knotsV = SurfaceFromControlNet.Knots(access, 2, maxV);
      // Degree is maxU - 1 clipped to 1..3: maxU = 1 gives 1, maxU = 3 gives 2, and maxU of 4 or
      // more gives 3.
      int degreeU = (maxU - 1).Clip(1, 3);
      int degreeV = (maxV - 1).Clip(1, 3);
      // Arguments are dimension 3, the rational flag, orders (degree + 1) and point counts (max
      // index + 1).
      Rhino.Geometry.NurbsSurface nurbsSurface = Rhino.Geometry.NurbsSurface.Create(3, rational, degreeU + 1, degreeV + 1, maxU + 1, maxV + 1);
      for (int uIndex = 0; uIndex <= maxU; ++uIndex)
      {
        // The rectangle check guarantees that every (v, u) key looked up here exists.
        for (int vIndex = 0; vIndex <= maxV; ++vIndex)
        {
          RC key = new(vIndex, uIndex);
          (Node node, _) = grid[key];
          nurbsSurface.Points.SetPoint(uIndex, vIndex, node.Location);
        }
      }
      if (knotsU == null)
        nurbsSurface.KnotsU.CreateUniformKnots(1.0);
      else
      {
        // Values are written from knot index 0 for the length of the supplied array.
        for (int index = 0; index < knotsU.Length; ++index)
          nurbsSurface.KnotsU[index] = knotsU[index];
      }
      if (knotsV == null)
        nurbsSurface.KnotsV.CreateUniformKnots(1.0);
      else
      {
        for (int index = 0; index < knotsV.Length; ++index)
          nurbsSurface.KnotsV[index] = knotsV[index];
      }
      access.SetItem(0, nurbsSurface);
    }
  }

  /// <summary>
  /// Reads the twig at the given input index and returns its values. It returns null with no error
  /// when there is nothing to read. It returns null with an error when there are fewer than count
  /// values, or when a value drops below its predecessor. Equal neighbours pass, so [0, 0, 1, 2] is
  /// kept and [0, 2, 1] is rejected.
  /// </summary>
  private static double[] Knots(IDataAccess access, int index, int count)
  {
    access.GetTwig<double>(index, out var twig);
    // The null-conditionals turn a missing twig into a null array instead of an exception.
    double[] knots = twig?.NonNullItems?.ToArray<double>();
    if (knots == null)
      return knots;
    if (knots.Length < count)
    {
      access.AddError($"The '{access.NameIn(index)}' input contains an invalid knot vector.", "Valid knot vectors must contain at least as many values as the control-point column.");
      return null;
    }
    if (knots.Length > 1)
    {
      for (int i = 1; i < knots.Length; ++i)
      {
        if (knots[i] < knots[i - 1])
        {
          access.AddError($"The '{access.NameIn(index)}' input contains an invalid knot vector.", "Valid knot vectors may not contain decreasing values.");
          return null;
        }
      }
    }
    return knots;
  }
}

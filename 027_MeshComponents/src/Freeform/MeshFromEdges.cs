/*
 * Builds a mesh from a collection of lines using RhinoCommon's Mesh.CreateFromLines, with a
 * maximum face valence and a fixed tolerance of 0.1. A second output reports how many lines did
 * not become mesh edges, computed as the number of non-null lines minus the mesh's topology edge
 * count.
 */
using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.UI;

using System;
using System.Linq;
using System.Collections.Generic;

using Rhino.Display;
using Rhino.Geometry;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;

namespace MeshComponents.Freeform
{
  [IoId("00000000-28f3-455d-900e-2302f32b7d83")]
  [Author("ObleDor")]
  public sealed class MeshFromEdges : Component
  {
    public MeshFromEdges()
      : base(new Nomen("Mesh From Edges", "Create a mesh out of a collection of potential edge lines.", "Mesh", "Freeform", 3, Rank.Normal))
    { }

    public MeshFromEdges(IReader reader) : base(reader)
    {

    }

    protected override void AddInputs(InputAdder inputs)
    {
      var edInput = inputs.AddLine("Edges", "Ed", "Collection of edges.", Access.Twig);
      edInput.Set(new Line[] {
      new Line(0, 0, 0, 1, 0, 0),
      new Line(1, 0, 0, 2, 0, 0),
      new Line(2, 0, 0, 2, 0, 1),
      new Line(2, 0, 1, 2, 1, 1),
      new Line(2, 1, 1, 2, 1, 0),
      new Line(2, 1, 0, 1, 1, 0),
      new Line(1, 1, 0, 0, 1, 0),
      new Line(0, 1, 0, 0, 0, 0),
      new Line(0, 0, 0, 1, 1, 0),
      new Line(2, 0, 0, 2, 1, 0),
      new Line(1, 1, 0, 2, 0, 0),
      });

      var vlInput = inputs.AddInteger("Valence", "Vl", "Allowed facet valence, i.e. the maximum number of allowed edges per facet.", Access.Item);
      vlInput.Set(new[] { 4 });
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Mesh", "Ms", "Mesh constructed from edges which were part of closed loops.", Access.Item);
      outputs.AddInteger("Shortfall", "Sf", "Number of lines, which did not become mesh edges.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetTwig(0, out Twig<Line> twig);
      access.GetItem(1, out int valence);
      // The valence is handed to RectifyDomain together with the range 3 to 1000.
      access.RectifyDomain(ref valence, (3, 1000), "valence");
      // The tolerance is a fixed 0.1 and does not follow the document tolerance.
      var tol = 0.1;

      // Null lines are dropped, and only the remaining lines are counted for both the minimum and
      // the shortfall.
      var nn = twig.NonNullItems.ToArray();
      if(nn.Length < 2)
      {
        access.AddError("Insufficient edges.", "At least two edges are required for a mesh.");
        return;
      }

      var curves = nn.Convert(l => new LineCurve(l));
      var m = Mesh.CreateFromLines(curves, valence, tol);
      if(m == null)
      {
        // When no mesh can be built, every line counts as shortfall, no mesh is output and no
        // error is reported.
        access.SetItem(1, nn.Length);
        return;
      }
      // Fewer topology edges than input lines means some lines were left out. For example, 11
      // lines that yield 9 edges give a shortfall of 2.
      if (m.TopologyEdges.Count < nn.Length)
      {
        access.AddWarning("Unused edges", "When using strictly planar edges, errors in the coplanarity can lead to edges \"ignored\" by the tesselation, if they would lead to non-planar facets.");
      }

      access.SetItem(0, m);
      access.SetItem(1, nn.Length - m.TopologyEdges.Count);
    }
  }
}

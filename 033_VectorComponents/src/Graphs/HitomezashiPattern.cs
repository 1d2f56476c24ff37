/*
 * Builds a graph of running stitches on an integer grid, with one node for each pair of vertical
 * and horizontal offset entries, placed at (x, y, 0). It then adds alternating edges along every
 * column and every row, and the matching boolean picks where each line's dashes start. Columns are
 * driven by Vo and rows by Ho. The point array and the edge index pairs are handed to
 * Graph.Create. Empty inputs give an empty graph.
 */
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using GrasshopperIO;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Graphs;
using Grasshopper2.UI;

using Rhino.Geometry;

namespace VectorComponents.Graphs
{
  [IoId("00000000-3d22-42fa-b541-6791a477bb6b")]
  [Author("ObleDor")]
  public sealed class HitomezashiPattern : Component
  {
    public HitomezashiPattern() : base(new Nomen("Hitomezashi Pattern", "Create a Hitomezashi stitching pattern out of two boolean sequences.", "Mesh", "Graph", 10))
    { }

    public HitomezashiPattern(IReader reader) : base(reader) {}

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddBoolean("Vertical Offsets", "Vo", "Vertical pattern offsets.", Access.Twig)
        .Set(true, false, true, false, false, true, true, true, false, true);

      inputs.AddBoolean("Horizontal Offsets", "Ho", "Horizontal pattern offsets.", Access.Twig)
        .Set(false, false, false, true, true, false, true, true, false, false);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGraph("Pattern", "Pt", "Graph of the generated pattern.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetTwig(0, out Twig<bool> verticals);
      access.GetTwig(1, out Twig<bool> horizontals);

      var vs = verticals.ToItemArray(ToArrayMethod.Always);
      var hs = horizontals.ToItemArray(ToArrayMethod.Always);

      var pts = new Point3d[vs.Length * hs.Length];
      var edges = new List<(int, int)>();
      int Nx = vs.Length;

      // Row-major index: with Nx = 10, grid point (3, 2) lands at 3 + 2 * 10 = 23.
      int Map(int χ, int γ) => χ + γ * Nx;

      for (int y = 0; y < hs.Length; y++)
        for (int x = 0; x < Nx; x++)
          pts[Map(x, y)] = new Point3d(x, y, 0);

      for (int x = 0; x < Nx; x++)
      {
        // True starts the dashes on the first segment of the column and false on the second; with
        // 10 horizontal entries, τ = 0 links rows 0-1, 2-3, 4-5, 6-7 and 8-9, while τ = 1 links
        // 1-2, 3-4, 5-6 and 7-8.
        var τ = vs[x] ? 0 : 1;
        for (int i = 0; i < hs.Length - 1; i++)
          if (i % 2 == τ)
            edges.Add((Map(x, i), Map(x, i + 1)));
      }

      for (int y = 0; y < hs.Length; y++)
      {
        // Rows follow the same dashing, each phased by its own horizontal offset.
        var τ = hs[y] ? 0 : 1;
        for (int i = 0; i < Nx - 1; i++)
          if (i % 2 == τ)
            edges.Add((Map(i, y), Map(i + 1, y)));
      }

      var gr = Graph.Create(pts, edges);

      access.SetItem(0, gr);
    }
  }
}

/*
 * Appends every non-null mesh in the input twig into one new mesh. Optionally it then combines
 * coincident vertices, and it can also match nearby edges. The edge-matching tolerance comes from
 * the joined mesh itself: it is set just under its shortest edge that is not degenerate.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

using Rhino.Geometry;

namespace MeshComponents.Modifiers
{
  [IoId("00000000-55af-4751-a935-33be867d16da")]
  [Author("AlexK")]
  public sealed class JoinMeshes : Component
  {
    public JoinMeshes() : base(new Nomen("Join Meshes", "Join several meshes into a single mesh.", "Mesh", "Modifiers", 1, Rank.Important))
    { }

    public JoinMeshes(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // The three default meshes are plane strips placed side by side, with different face
      // densities, so their shared borders do not line up vertex for vertex.
      inputs.AddMesh("Meshes", "Ms", "List of meshes to join.", Access.Twig).Set(Mesh.CreateFromPlane(Plane.WorldXY, new Interval(-1,1), new Interval(-1,1), 10, 10), Mesh.CreateFromPlane(Plane.WorldXY, new Interval(1,2), new Interval(-1,1), 6, 6), Mesh.CreateFromPlane(Plane.WorldXY, new Interval(-1,2), new Interval(1,1.5), 12, 2));
      inputs.AddBoolean("Merge Vertices", "Mv", "Merge coincident vertices in the joined mesh.", ("Merge", "Merge coincident vertices."), ("Retain", "Retain coincident vertices as separate elements.")).Set(false);
      inputs.AddBoolean("Match Edges", "Me", "Match edges in the joined mesh.", ("Match", "Match nearby edges."), ("Leave", "Do not adjust nearby edges to match.")).Set(false);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Mesh", "Ms", "Joined mesh.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetTwig<Mesh>(0, out var ms);
      access.GetItem(1, out bool merge);
      access.GetItem(2, out bool match);

      // The result always starts as a new empty mesh, so null entries and an empty twig give an
      // empty mesh rather than an error.
      var m = new Mesh();
      m.Append(ms.NonNullItems);

      // Merging happens before edge matching, so the topology edges measured below already reflect
      // the combined vertices.
      if (merge)
        m.Vertices.CombineIdentical(true, true);

      if (match)
      {
        // Starts at infinity; each shorter edge lowers it, and the final value is shrunk by 1%,
        // so the tolerance ends just below the shortest edge.
        double maxEdge = double.PositiveInfinity;
        for (int i = 0; i < m.TopologyEdges.Count; i++)
        {
          double len = m.TopologyEdges.EdgeLine(i).Length;

          // Edges shorter than 0.000001 are skipped so that degenerate edges do not pull the
          // tolerance down to almost zero.
          if (len < 0.000001)
            continue;

          // Example: edges of 0.2 then 0.5 give min(inf, 0.2) = 0.2, then min(0.2, 0.5) = 0.2.
          maxEdge = Math.Min(maxEdge, len);
        }

        // If no edge passes the length check, maxEdge stays at positive infinity and infinity ×
        // 0.99 is still infinity.
        m.MatchEdges(maxEdge * 0.99, true);
      }

      access.SetItem(0, m);
    }
  }
}

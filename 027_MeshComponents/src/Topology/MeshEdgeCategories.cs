/*
 * Sorts every topological edge of a mesh into one of four groups by how many facets meet at it:
 * naked with one, welded or unwelded with two, and non-manifold with three or more. Each edge goes
 * to exactly one group, except that an edge with no facets raises an error and goes to none. The
 * current component outputs each group as a line list plus a hidden parallel list of edge indices,
 * while the obsolete component outputs only lines and carries each edge index in per-item
 * metadata. Both scan the edges once in ascending index order, so every list stays sorted by edge
 * index.
 */
using System;
using System.Collections.Generic;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Grasshopper2.Parameters;
using Rhino.Geometry;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Doc;

namespace MeshComponents.Topology
{
  [Author("ObleDor")]
  [IoId("00000000-828d-4aba-97e9-8eb6c2cb6bf9")]
  public sealed class MeshEdgeCategories : ModularComponent
  {
    public MeshEdgeCategories() : base(new Nomen("Edge Categories", "Group the edges of a mesh into various mutually exclusive categories.", "Mesh", "Topology", 20, Rank.Obscure))
    {
    }

    // De-serialisation constructor:
    public MeshEdgeCategories(IReader reader) : base(reader) { }

    protected override void AddInputs(ModularInputAdder inputs)
    {
      inputs.RegularAdder.AddMesh("Mesh", "Ms", "Mesh whose edges to categorise.", Access.Item, Requirement.MustExist);
    }

    protected override void AddOutputs(ModularOutputAdder outputs)
    {
      // Outputs alternate between a line list and its index list, and each pair shares a group
      // label and related colours; Process and the icon loop rely on this order, with lines at
      // even positions and indices at the odd position after each.
      outputs.AddLine("Welded Edges", "We", "Edges with two adjacent facets and no stacked vertices.", "Welded", OpenColor.Lime4, Access.Twig);
      outputs.AddHiddenInteger("Welded Indices", "Wi", "Indices of edges with two adjacent facets and no stacked vertices.", "Welded", OpenColor.Lime3, Access.Twig);
      outputs.AddLine("Unwelded Edges", "Ue", "Edges with two adjacent facets and stacked vertices on one or both ends.", "Unwelded", OpenColor.Yellow5, Access.Twig);
      outputs.AddHiddenInteger("Unwelded Indices", "Ui", "Indices of edges with two adjacent facets and stacked vertices at one or both ends.", "Unwelded", OpenColor.Yellow4, Access.Twig);
      outputs.AddLine("Naked Edges", "Ne", "Edges with only a single adjacent facet.", "Naked", OpenColor.Orange4, Access.Twig);
      outputs.AddHiddenInteger("Naked Indices", "Ni", "Indices of edges with only a single adjacent facet.", "Naked", OpenColor.Orange3, Access.Twig);
      outputs.AddLine("Non-manifold Edges", "Xe", "Edges with three or more adjacent facets.", "Non-Manifold", OpenColor.Red9, Access.Twig);
      outputs.AddHiddenInteger("Non-manifold Indices", "Xi", "Indices of edges with three or more adjacent facets.", "Non-Manifold", OpenColor.Red3, Access.Twig);

      // i takes the values 0, 2, 4 and 6, which gives the four line outputs the edge icon and the
      // output after each the index icon; adding or reordering outputs must keep this pairing.
      for (int i = 0; i <= 6; i += 2)
      {
        ((IDocumentObject)outputs[i    ]).CustomValues.Set("__icon", "EdgeIcon");
        ((IDocumentObject)outputs[i + 1]).CustomValues.Set("__icon", "IndexIcon");
      }
    }

    protected override void Process(IDataAccess access)
    {
      // Acquire values:
      access.GetItem(0, out Mesh mesh);

      // Every list is given capacity for all edges, the most any one group can hold, so no list
      // reallocates during the scan.
      var welded   = new List<Line>(mesh.TopologyEdges.Count);
      var unwelded = new List<Line>(mesh.TopologyEdges.Count);
      var naked    = new List<Line>(mesh.TopologyEdges.Count);
      var wild     = new List<Line>(mesh.TopologyEdges.Count);

      var welded_indices   = new List<int>(mesh.TopologyEdges.Count);
      var unwelded_indices = new List<int>(mesh.TopologyEdges.Count);
      var naked_indices    = new List<int>(mesh.TopologyEdges.Count);
      var wild_indices     = new List<int>(mesh.TopologyEdges.Count);

      for (int i = 0; i < mesh.TopologyEdges.Count; i++)
      {
        var line = mesh.TopologyEdges.EdgeLine(i);

        // The facet count at the edge picks the case, for example 1 for a boundary edge of an open
        // grid and 2 for an interior one.
        switch (mesh.TopologyEdges.GetConnectedFaces(i).Length)
        {
        case 0:
          // The error is recorded but the loop continues, so the remaining edges are still sorted
          // and output.
          access.AddError("Invalid edge", "An edge with no adjacent faces was present in the mesh.");
          continue;

        case 1:
          naked.Add(line);
          naked_indices.Add(i);
          continue;

        case 2:
          // For two-facet edges, IsEdgeUnwelded separates edges whose ends carry stacked vertices
          // from those that share their vertices across both facets.
          if (mesh.TopologyEdges.IsEdgeUnwelded(i))
          {
            unwelded.Add(line);
            unwelded_indices.Add(i);
          }
          else
          {
            welded.Add(line);
            welded_indices.Add(i);
          }
          continue;

        // Three or more adjacent facets mark the edge as non-manifold.
        default:
          wild.Add(line);
          wild_indices.Add(i);
          continue;
        }
      }

      // Output values:
      access.SetTwig(0, Garden.TwigFromList(welded));
      access.SetTwig(1, Garden.TwigFromList(welded_indices));

      access.SetTwig(2, Garden.TwigFromList(unwelded));
      access.SetTwig(3, Garden.TwigFromList(unwelded_indices));

      access.SetTwig(4, Garden.TwigFromList(naked));
      access.SetTwig(5, Garden.TwigFromList(naked_indices));

      access.SetTwig(6, Garden.TwigFromList(wild));
      access.SetTwig(7, Garden.TwigFromList(wild_indices));
    }
  }

  [Author("ObleDor")]
  [IoId("00000000-5c09-43e9-b748-da1450bcad63")]
  [Obsolete]
  public sealed class MeshEdgeCategories_Obsolete : Component
  {
    /// <summary>
    /// Shares its name and description with MeshEdgeCategories, but has only four line outputs.
    /// </summary>
    public MeshEdgeCategories_Obsolete() : base(new Nomen("Edge Categories", "Group the edges of a mesh into various mutually exclusive categories.", "Mesh", "Topology", 20, Rank.Obscure)) { }

    // De-serialisation constructor:
    public MeshEdgeCategories_Obsolete(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddMesh("Mesh", "Ms", "Mesh whose edges to categorise.", Access.Item, Requirement.MustExist);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddLine("Welded Edges", "We", "Edges with two adjacent facets and no stacked vertices.", Access.Twig);
      outputs.AddLine("Unwelded Edges", "Ue", "Edges with two adjacent facets and stacked vertices at one or both ends.", Access.Twig);
      outputs.AddLine("Naked Edges", "Ne", "Edges with only a single adjacent facet.", Access.Twig);
      outputs.AddLine("Non-manifold Edges", "Xe", "Edges with three or more adjacent facets.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      // Acquire values:
      access.GetItem(0, out Mesh mesh);

      var welded = new List<Line>(mesh.TopologyEdges.Count);
      var unwelded = new List<Line>(mesh.TopologyEdges.Count);
      var naked = new List<Line>(mesh.TopologyEdges.Count);
      var wild = new List<Line>(mesh.TopologyEdges.Count);

      var welded_meta = new List<MetaData>(mesh.TopologyEdges.Count);
      var unwelded_meta = new List<MetaData>(mesh.TopologyEdges.Count);
      var naked_meta = new List<MetaData>(mesh.TopologyEdges.Count);
      var wild_meta = new List<MetaData>(mesh.TopologyEdges.Count);

      for (int i = 0; i < mesh.TopologyEdges.Count; i++)
      {
        var line = mesh.TopologyEdges.EdgeLine(i);
        // Each edge's index travels as metadata on its line, taking the place of the separate
        // index outputs of the modular component.
        var meta = MetaData.Empty.Add(StandardNames.Data.Index, i);

        switch (mesh.TopologyEdges.GetConnectedFaces(i).Length)
        {
        case 0:
          access.AddError("Invalid edge", "An edge with no adjacent faces was present in the mesh.");
          continue;

        case 1:
          naked.Add(line);
          naked_meta.Add(meta);
          continue;

        case 2:
          if (mesh.TopologyEdges.IsEdgeUnwelded(i))
          {
            unwelded.Add(line);
            unwelded_meta.Add(meta);
          }
          else
          {
            welded.Add(line);
            welded_meta.Add(meta);
          }
          continue;

        default:
          wild.Add(line);
          wild_meta.Add(meta);
          continue;
        }
      }

      // Output values:
      access.SetTwig(0, Garden.TwigFromList(welded, welded_meta));
      access.SetTwig(1, Garden.TwigFromList(unwelded, unwelded_meta));
      access.SetTwig(2, Garden.TwigFromList(naked, naked_meta));
      access.SetTwig(3, Garden.TwigFromList(wild, wild_meta));
    }
  }
}

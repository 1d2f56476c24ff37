/*
 * Sets vertex tags on a copy of a SubD. Corner indices become corner vertices with creased edges,
 * and smooth indices become smooth vertices with smooth edges. The corner pass runs first. The
 * smooth pass skips indices that are missing, naked, non-manifold or already sharpened, collecting
 * them for warnings. Tags and sector coefficients are then recomputed and the surface mesh cache
 * is refreshed before output.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;

namespace SurfaceComponents.SubDs
{
  [IoId("00000000-43ff-4880-82a4-8db3f825838a")]
  [Author("AlexM")]
  public sealed class SubDVertexTags : Component
  {
    public SubDVertexTags() : base(new Nomen("SubD Vertex Tags", "Sharpen or smooth some of the vertices of a SubD.", "Surface", "SubD", 10, Rank.Normal)) { }
    public SubDVertexTags(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // The default input is an 8-unit cube mesh with one face per side, converted to a SubD.
      var subD = SubD.CreateFromMesh(Mesh.CreateFromBox(new BoundingBox(-4, -4, -4, 4, 4, 4), 1, 1, 1));
      inputs.AddSurface("SubD", "Sd", "Subdivision surface to affect.", access: Access.Item).Set(subD);
      // Both index lists are optional twigs, so either or both may be absent.
      inputs.AddInteger("Smooth", "Sm", "Optional indices of vertices to smooth.", access: Access.Twig, requirement: Requirement.MayBeMissing);
      inputs.AddInteger("Corner", "Cr", "Optional indices of vertices to sharpen.", access: Access.Twig, requirement: Requirement.MayBeMissing);
    }
    protected override void AddOutputs(OutputAdder outputs) => outputs.AddSurface("SubD", "Sd", "Modified subdivision surface.");
    protected override void Process(IDataAccess access)
    {
      access.GetItem(SubDParam, out object? subD);
      var surface = SurfaceBroker.ToSubD(subD, out string failure);
      if (surface is null) access.AddError("Invalid input surface.", $"The '{access.NameIn(SubDParam)}' input did not contain a shape which could be converted into a subdivision surface: {failure}");
      else
      {
        access.GetTwig(SmoothParam, out Twig<int> smooth);
        access.GetTwig(CornerParam, out Twig<int> corner);

        // Sets remove duplicate indices, so a repeated bad index is reported only once.
        var sharpenIndices = new HashSet<int>();
        var invalidIndices = new HashSet<int>();
        var nakedIndices = new HashSet<int>();
        var nonmanifoldIndices = new HashSet<int>();

        // Edits are made on a duplicate so the incoming SubD is left as it was.
        surface = (SubD)surface.Duplicate();
        if (corner is not null && corner.ItemCount > 0)
          foreach (int index in corner.NonNullItems)
          {
            var vertex = surface.Vertices.Find(index);
            if (vertex is null) invalidIndices.Add(index);
            else
            {
              // Every edge meeting a corner vertex is creased, not just the vertex itself tagged.
              foreach (var edge in vertex.Edges) edge.Tag = SubDEdgeTag.Crease;
              sharpenIndices.Add(index);
              vertex.Tag = SubDVertexTag.Corner;
            }
          }
        // Because this pass runs after the corner pass and sets every edge of a smoothed vertex,
        // an edge shared by a corner vertex and a smoothed neighbour ends up Smooth.
        if (smooth is not null && smooth.ItemCount > 0)
          foreach (var index in smooth.NonNullItems)
          {
            var vertex = surface.Vertices.Find(index);
            // Checks run in order: missing, naked, non-manifold, then also listed as a corner. A
            // conflict keeps the corner and adds the warning each time it occurs.
            if (vertex is null) invalidIndices.Add(index);
            else if (IsNaked(vertex)) nakedIndices.Add(index);
            else if (IsNonManifold(vertex)) nonmanifoldIndices.Add(index);
            else if (sharpenIndices.Contains(index)) access.AddWarning("Conflicting Indices", "Vertices which appear in both lists will be sharpened.");
            else
            {
              vertex.Tag = SubDVertexTag.Smooth;
              foreach (var edge in vertex.Edges) edge.Tag = SubDEdgeTag.Smooth;
            }
          }
        // A single missing index gets a singular message naming it; several are joined with
        // commas.
        if (invalidIndices.Count is 1) access.AddWarning("Invalid Index", $"The SubD does not contain a vertex with the index {invalidIndices.First()}.");
        else if (invalidIndices.Count > 1) access.AddWarning("Invalid Indices", $"The SubD does not contain vertices with indices ({string.Join(",", invalidIndices)}).");

        if (nakedIndices.Count > 0) access.AddWarning("Naked Vertices", "Naked vvertices cannot be made smooth.");
        if (nonmanifoldIndices.Count > 0) access.AddWarning("Nonmanifold Vertices", "Non-manifold vertices cannot be made smooth.");

        // Recomputes derived tags and sector coefficients after the manual tag edits, then
        // rebuilds the surface mesh cache before the copy is output.
        surface.UpdateAllTagsAndSectorCoefficients();
        surface.UpdateSurfaceMeshCache(true);
        access.SetItem(SubDParam, surface);
      }
    }

    const int SubDParam = 0;
    const int SmoothParam = 1;
    const int CornerParam = 2;

    /// <summary>
    /// A vertex counts as naked when any of its edges borders exactly one face.
    /// </summary>
    static bool IsNaked(SubDVertex v)
    {
      foreach (var edge in v.Edges) if (edge.FaceCount is 1) return true;
      return false;
    }
    /// <summary>
    /// A vertex counts as non-manifold when any of its edges meets more than two faces.
    /// </summary>
    static bool IsNonManifold(SubDVertex v)
    {
      foreach (var edge in v.Edges) if (edge.FaceCount > 2) return true;
      return false;
    }
  }
}

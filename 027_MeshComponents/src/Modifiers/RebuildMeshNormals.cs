/*
 * Outputs a copy of the input mesh whose vertex and facet normals are recomputed from its shape.
 * Process reads the mesh, duplicates it, rebuilds the normals on the copy and writes the copy out.
 */
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;

namespace MeshComponents.Modifiers;

/// <summary>
/// Reconstructs the vertex and facet normals of a mesh.
/// </summary>
[IoId("00000000-8b29-4b9e-be5c-53f2351536d0")]
[Author("ObleDor")]
public sealed class RebuildMeshNormals : Component
{
  /// <inheritdoc/>
  public RebuildMeshNormals() : base(new Nomen("Rebuild Mesh Normals", "Reconstruct all vertex and facet normals based on the shape of the mesh.", "Mesh", "Modifiers", 50, Rank.Normal, null))
  { }
  /// <summary/>
  public RebuildMeshNormals(IReader reader) : base(reader)
  { }
  /// <inheritdoc/>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddMesh("Mesh", "Ms", "Mesh whose normals to reconstruct.");
  }
  /// <inheritdoc/>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddMesh("Mesh", "Ms", "Mesh with reconstructed normals.");
  }
  /// <inheritdoc/>
  protected override void Process(IDataAccess access)
  {
    _ = access.GetItem(0, out Mesh mesh);

    // Rebuilding on a duplicate leaves the incoming mesh instance unchanged.
    mesh = mesh.DuplicateMesh();
    mesh.RebuildNormals();

    access.SetItem(0, mesh);
  }
}

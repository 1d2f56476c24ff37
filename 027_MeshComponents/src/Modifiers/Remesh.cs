/*
 * Builds a new quad mesh from an input mesh, guided only by a target facet count. Process fills a
 * QuadRemeshParameters with fixed settings, runs Mesh.QuadRemesh, and outputs the result with its
 * facet count, or raises an error when no mesh comes back.
 */
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

namespace MeshComponents.Modifiers;

/// <summary>
/// Creates a new quad mesh based on the shape of an existing mesh.
/// </summary>
[IoId("00000000-3d3d-4b15-974b-1e2bcf75467e")]
[Author("ObleDor")]
public sealed class Remesh : Component
{
  /// <inheritdoc/>
  public Remesh() : base(new Nomen("Remesh", "Create a new mesh based on the shape of an existing one.", "Mesh", "Topology", 1, Rank.Normal, null))
  { }
  /// <summary/>
  public Remesh(IReader reader) : base(reader)
  { }
  /// <inheritdoc/>
  protected override void AddInputs(InputAdder inputs)
  {
    _ = inputs.AddMesh("Mesh", "Ms", "Base mesh.");

    var input = (Parameter<int>)inputs.AddInteger("Target Count", "Tn", "Target facet count. High curvature areas in the mesh may cause the remesher to veer away from the target.");
    input.Set(1000);
  }
  /// <inheritdoc/>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddMesh("Mesh", "Ms", "Created mesh.");
    outputs.AddInteger("Count", "Cn", "Final number of mesh facets.");
  }
  /// <inheritdoc/>
  protected override void Process(IDataAccess access)
  {
    _ = access.GetItem(0, out Mesh mesh);
    _ = access.GetItem(1, out int count);

    // Edge length is left at zero and the count is set, so the count is the only size target;
    // adaptive count lets curved regions add quads beyond it, so the final count can differ from
    // the input.
    var options = new QuadRemeshParameters
    {
      AdaptiveQuadCount = true,
      TargetEdgeLength = 0,
      GuideCurveInfluence = 0,
      PreserveMeshArrayEdgesMode = 0,
      TargetQuadCount = count,
      DetectHardEdges = true,
      SymmetryAxis = QuadRemeshSymmetryAxis.None
    };
    mesh = mesh.QuadRemesh(options);
    if (mesh is null)
    {
      access.AddError("Failed Remesh", "The remeshing failed to yield a result.");
      return;
    }

    // Normals are rebuilt only when the remeshed result has none.
    if (mesh.Normals.Count == 0)
      mesh.RebuildNormals();

    access.SetItem(0, mesh);
    access.SetItem(1, mesh.Faces.Count);
  }
}

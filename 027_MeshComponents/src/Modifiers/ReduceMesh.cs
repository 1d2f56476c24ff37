/*
 * Lowers the facet count of a mesh toward a target using Mesh.Reduce, which reports progress and
 * stops when the solution's cancellation token fires. Process duplicates the input, reduces the
 * copy in place, and outputs it along with the number of facets left.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;
using GrasshopperIO;
using Rhino.Geometry;

namespace MeshComponents.Modifiers;

/// <summary>
/// Reduces the facet count of a mesh.
/// </summary>
[IoId("00000000-c50f-46fe-9973-793bcf6c9ad5")]
[Author("ObleDor")]
public sealed class ReduceMesh : Component
{
  /// <inheritdoc/>
  public ReduceMesh() : base(new Nomen("Reduce Mesh", "Reduce the facet count of a mesh by merging smaller facets into larger ones.", "Mesh", "Topology", 1, Rank.Normal, null))
  { }
  /// <summary/>
  public ReduceMesh(IReader reader) : base(reader)
  { }
  /// <inheritdoc/>
  protected override void AddInputs(InputAdder inputs)
  {
    _ = inputs.AddMesh("Mesh", "Ms", "Mesh to reduce.");

    var input = (Parameter<int>)inputs.AddInteger("Target Count", "Tn", "Facet target count.");
    input.Set(100);

    var input2 = (Parameter<bool>)inputs.AddBoolean("Allow Distortion", "Ad", "Specifies whether the mesh shape may be distorted.", ("Distort", "Allow the mesh to be distored during reduction."), ("Retain", "Retain the shape of the mesh during reduction."));
    input2.Set(true);
  }
  /// <inheritdoc/>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddMesh("Mesh", "Ms", "Mesh with reduced facet count.");
    outputs.AddInteger("Count", "Cn", "Number of remaining mesh facets.");
  }
  /// <inheritdoc/>
  protected override void Process(IDataAccess access)
  {
    _ = access.GetItem(0, out Mesh mesh);
    _ = access.GetItem(1, out int count);
    _ = access.GetItem(2, out bool distort);

    var progress = new Progress<double>();
    // Reduce reports progress as a fraction, which is scaled here to a whole percentage, so 0.25
    // becomes 25.
    progress.ProgressChanged += (_, p) => access.SetProgress((int)(100.0 * p));

    // Reduce changes the mesh in place, so it runs on a duplicate.
    mesh = mesh.DuplicateMesh();
    if (mesh is null)
      return;

    // On failure an error is raised with the message Reduce returned, or with a generic message
    // when that is null, and the copy is still output below along with its current facet count.
    if (!mesh.Reduce(count, distort, 10, false, access.Solution.Token, progress, out var error, false))
      access.AddError("Failed reduction.", error ?? "Mesh reduction failed for unknown reasons.");

    if (mesh is not null)
    {
      access.SetItem(0, mesh);
      access.SetItem(1, mesh.Faces.Count);
    }
  }
}

/*
 * Removes mesh facets picked out by up to three optional limits on area, aspect ratio and edge
 * length, and reports how many were picked. Missing limits become NaN, and NaN or non-positive
 * limits skip their pass. One boolean per face starts as true, and each pass sets it to false for
 * faces it picks. A later pass skips faces an earlier one already picked, so each face is counted
 * at most once. The array is then used as the inclusion list for a new mesh.
 */
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Rhino.Geometry;
namespace MeshComponents.Modifiers;

/// <summary>
/// Represents a <see cref="Component"/> that can delete mesh facets which
/// contravene certain criteria.
/// </summary>
[IoId("00000000-4a64-4bad-8bfa-d333bb2f44b0")]
[Author("ObleDor")]
public sealed class DeleteParticularFacets : Component
{
  #region construction

  /// <summary>
  /// Initializes a new instance of the <see cref="DeleteParticularFacets"/> component.
  /// </summary>
  public DeleteParticularFacets()
    : base(new Nomen("Delete Particular Facets", "Delete all mesh facets whose properties exceed various threshold values."
          , "Mesh", "Modifiers", 20, Rank.Normal))
  {
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="DeleteParticularFacets"/> component
  /// using deserialization.
  /// </summary>
  /// <param name="reader">The reader to use to restore the state of the component.</param>
  public DeleteParticularFacets(IReader reader)
    : base(reader)
  {
  }

  #endregion construction

  #region I/O

  /// <inheritdoc/>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddMesh("Mesh", "Ms", "Mesh whose facets to delete.");

    inputs.AddNumber("Area", "Ar", "Optional area limit. Facets with areas smaller than this will be deleted."
          , requirement: Grasshopper2.Parameters.Requirement.MayBeMissing);

    inputs.AddNumber("Aspect", "As", "Optional aspect ratio limit. Facets with aspect ratios less than this will be deleted."
          , requirement: Grasshopper2.Parameters.Requirement.MayBeMissing);

    // Each limit is optional, so any subset of the passes can run.
    inputs.AddNumber("Edge Length", "El", "Optional edge length limit. Facets whose shortest edge is smaller than this value will be deleted."
        , requirement: Grasshopper2.Parameters.Requirement.MayBeMissing);
  }

  /// <inheritdoc/>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddMesh("Mesh", "Ms", "Mesh with deleted facets");
    // The count is the number of faces whose flag was switched to false.
    outputs.AddInteger("Count", "Cc", "Number of deleted facets");
  }

  /// <inheritdoc/>
  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Mesh mesh);

    // NaN marks a missing limit so the pass guards below can test it together with non-positive
    // values.
    if (!access.GetItem(1, out double maxArea)) maxArea = double.NaN;

    if (!access.GetItem(2, out double maxAspect)) maxAspect = double.NaN;

    if (!access.GetItem(3, out double maxEdge)) maxEdge = double.NaN;

    var deleteFaces = new bool[mesh.Faces.Count];
    // True means the face is kept by CreateFromFilteredFaceList.
    deleteFaces.SetAll(true);
    int deleteCounter = 0;

    // For example, with maxArea 1, a face of area 0.5 is flagged false and counted, and the later
    // passes skip it.
    if (!double.IsNaN(maxArea) && maxArea > 0)
    {
      for (int i = 0; i < mesh.Faces.Count; i++)
        if (mesh.Faces[i].Area(mesh) <= maxArea)
        {
          deleteCounter++;
          deleteFaces[i] = false;
        }
    }

    // Here a face is picked when its aspect ratio is above the limit.
    if (!double.IsNaN(maxAspect) && maxAspect > 0)
    {
      for (int i = 0; i < mesh.Faces.Count; i++)
        if (deleteFaces[i] && mesh.Faces.GetFaceAspectRatio(i) > maxAspect)
        {
          deleteCounter++;
          deleteFaces[i] = false;
        }
    }

    // The first item of EdgeRange is compared with the limit, at or below which the face is
    // picked.
    if (!double.IsNaN(maxEdge) && maxEdge > 0)
    {
      for (int i = 0; i < mesh.Faces.Count; i++)
        if (deleteFaces[i] && mesh.Faces[i].EdgeRange(mesh).Item1 <= maxEdge)
        {
          deleteCounter++;
          deleteFaces[i] = false;
        }
    }

    // With nothing picked, the original mesh is passed on without copying.
    if (deleteCounter is 0)
    {
      access.SetItem(0, mesh);
      access.SetItem(1, deleteCounter);
    }
    else
    {
      // Builds a new mesh from only the faces still flagged true, leaving the input mesh
      // unchanged.
      mesh = Mesh.CreateFromFilteredFaceList(mesh, deleteFaces);
      // Compacting drops vertices left unused once faces are gone.
      mesh.Compact();

      access.SetItem(0, mesh);
      access.SetItem(1, deleteCounter);
    }
  }
  #endregion I/O
}

/*
 * Collapses mesh facets that fall under up to three optional limits on area, aspect ratio and edge
 * length, and reports how many were collapsed. A missing limit becomes NaN, and a NaN or
 * non-positive limit skips its step. The steps run in a fixed order on one duplicate, so each
 * later step works on the mesh the earlier ones left.
 */
using Grasshopper2.Extensions;
using Grasshopper2.UI;
namespace MeshComponents.Modifiers;

/// <summary>
/// Represents a <see cref="Component"/> that can collapse mesh facets which
/// contravene certain criteria.
/// </summary>
[IoId("00000000-a307-4736-974b-c478964b755b")]
[Author("ObleDor")]
public sealed class CollapseParticularFacets : Component
{
  #region construction

  /// <summary>
  /// Initializes a new instance of the <see cref="CollapseParticularFacets"/> component.
  /// </summary>
  public CollapseParticularFacets()
    : base(new Nomen("Collapse Particular Facets", "Collapse mesh facets whose properties exceed given threshold values."
          , "Mesh", "Modifiers", 20, Rank.Normal))
  {
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="CollapseParticularFacets"/> component
  /// using deserialization.
  /// </summary>
  /// <param name="reader">The reader to use to restore the state of the component.</param>
  public CollapseParticularFacets(IReader reader)
    : base(reader)
  {
  }

  #endregion construction

  #region I/O

  /// <inheritdoc/>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddMesh("Mesh", "Ms", "Mesh whose facets to collapse.");

    // Each limit may be missing, so any combination of the three steps can run.
    inputs.AddNumber("Area", "Ar", "Optional area limit. Facets with areas smaller than this limit will be collapsed."
          , requirement: Grasshopper2.Parameters.Requirement.MayBeMissing);

    inputs.AddNumber("Aspect", "As", "Optional aspect ratio limit. Facets with aspect ratios less than this limit will be collapsed."
          , requirement: Grasshopper2.Parameters.Requirement.MayBeMissing);

    inputs.AddNumber("Edge Length", "El", "Optional edge length limit. Facets with edges whose lengths are smaller than this limit will be collapsed."
        , requirement: Grasshopper2.Parameters.Requirement.MayBeMissing);
  }

  /// <inheritdoc/>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddMesh("Mesh", "Ms", "Mesh with collapsed facets");
    // The count sums the return values of the collapse calls that ran.
    outputs.AddInteger("Count", "Cc", "Number of collapsed facets");
  }

  /// <inheritdoc/>
  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Rhino.Geometry.Mesh mesh);

    // Mapping a missing value to NaN lets one check per limit cover both missing and invalid
    // input.
    if (!access.GetItem(1, out double maxArea)) maxArea = double.NaN;

    if (!access.GetItem(2, out double maxAspect)) maxAspect = double.NaN;

    if (!access.GetItem(3, out double maxEdgeLength)) maxEdgeLength = double.NaN;

    // The collapse calls change the mesh they are called on, so they work on a copy.
    mesh = mesh.DuplicateMesh();
    int collapseCounter = 0;

    if (!double.IsNaN(maxArea) && maxArea > 0)
    {
      // Positive infinity as the second bound leaves the area limit as the only criterion.
      collapseCounter += mesh.CollapseFacesByArea(maxArea, double.PositiveInfinity);
    }

    if (!double.IsNaN(maxAspect) && maxAspect > 0)
    {
      // Runs after the area step, so it sees faces already collapsed there.
      collapseCounter += mesh.CollapseFacesByByAspectRatio(maxAspect);
    }

    if (!double.IsNaN(maxEdgeLength) && maxEdgeLength > 0)
    {
      // Passing false selects edges shorter than the limit rather than longer.
      collapseCounter += mesh.CollapseFacesByEdgeLength(false, maxEdgeLength);
    }

    access.SetItem(0, mesh);
    // With no usable limits the duplicate is output with a count of 0.
    access.SetItem(1, collapseCounter);
  }
  #endregion I/O
}

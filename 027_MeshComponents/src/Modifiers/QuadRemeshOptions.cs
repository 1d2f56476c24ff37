/*
 * Builds a named-value tuple of quad remesh settings from the component inputs, and parses such a
 * tuple back into Rhino QuadRemeshParameters. Process writes exactly one of 'count' or 'length',
 * and writes keys for edges and symmetry only when a non-None choice is made. Parse reads each key
 * it recognises, accepts string spellings (and integers for edges and influence), and keeps the
 * parameter defaults wherever a key is absent or not recognised. The key names and spellings
 * written in Process must match the ones Parse compares against, or settings fall back to defaults
 * without any error.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.Extensions;
using Grasshopper2.Data;
using Grasshopper2.Types;
using Grasshopper2.Types.Numeric;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;

namespace MeshComponents.Modifiers.Options;

/// <summary>
/// Creates settings used for quad remesh operations.
/// </summary>
[IoId("00000000-525c-4795-b28d-cc0f9c8d14fe")]
[Author("ObleDor")]
[Obsolete]
public sealed class QuadRemeshOptions : Component
{
  /// <inheritdoc/>
  public QuadRemeshOptions() : base(new Nomen("Quad Remesh Options", "Create settings used for quad remesh operations.", "Mesh", "Topology", 1, Rank.Normal, null))
  { }
  /// <summary/>
  public QuadRemeshOptions(IReader reader) : base(reader)
  { }
  /// <inheritdoc/>
  protected override void AddInputs(InputAdder inputs)
  {
    // Count and length are both optional so that either one can set the quad size; Process needs
    // at least one of them and prefers the count.
    var input = (Parameter<int>)inputs.AddInteger("Target Count", "Tc", "Target quad count. When unset, the 'Target Length' will be used instead.", Access.Item, Requirement.MayBeMissing);
    input.Set(2000);

    var input1 = (Parameter<double>)inputs.AddNumber("Target Length", "Tl", "Target edge length. When unset, the 'Target Count' will be used instead.", Access.Item, Requirement.MayBeMissing);
    input1.Set(1.0);

    // Adaptive size is declared with a default of 50 and bounds of 0 to 100, and Parse clips it
    // again to that range.
    inputs.AddInteger("Adaptive Size", "As", "A number between zero and one hundred controlling how quad sizes change depending on curvature.", new UiInteger(50, 0, 100), Access.Item, Requirement.MustExist);
    var input2 = (Parameter<bool>)inputs.AddBoolean("Adaptive Count", "Ac", "Specifies whether high curvature areas are allowed to affect the target quad count.", ("Adaptive", "Add quads in high curvature areas."), ("Static", "Adhere to target count."), Access.Item, Requirement.MustExist);
    input2.Set(true);

    // Edge, symmetry and influence enums are turned into lower-case strings in Process, and a None
    // choice for edges or symmetry writes no key.
    inputs.AddEnum("Maintain Edges", "Me", "Specifies how surface edges are maintained during remeshing.", QuadRemeshEdgeBehaviour.None, Access.Item, Requirement.MustExist);

    input2 = (Parameter<bool>)inputs.AddBoolean("Maintain Creases", "Mc", "Specifies whether sharp creases are maintained.", ("Maintain", "Maintain sharp creases during remeshing."), ("Ignore", "Ignore sharp creases during remeshing."), Access.Item, Requirement.MustExist);
    input2.Set(true);

    inputs.AddEnum("Symmetry", "Sy", "Symmetry axis to apply during remeshing.", QuadRemeshSymmetry.None, Access.Item, Requirement.MustExist);
    inputs.AddEnum("Guide Influence", "Gi", "Options for guide curve behaviour.", QuadRemeshGuideInfluence.Approximate, Access.Item, Requirement.MustExist);
  }
  /// <inheritdoc/>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddTuple("Options", "Op", "Quad remesh options tuple.", Access.Item);
  }
  /// <inheritdoc/>
  protected override void Process(IDataAccess access)
  {
    // The booleans returned for the first two inputs record whether each was supplied, and they
    // choose between count mode and length mode below; the other results are discarded because
    // those inputs must exist.
    var valueSet = access.GetItem(0, out int size);
    var radiusSet = access.GetItem(1, out double length);
    _ = access.GetItem(2, out int adaptiveSize);
    _ = access.GetItem(3, out bool adaptiveCount);
    _ = access.GetItem(4, out QuadRemeshEdgeBehaviour maintainEdges);
    _ = access.GetItem(5, out bool maintainCreases);
    _ = access.GetItem(6, out QuadRemeshSymmetry symmetry);
    _ = access.GetItem(7, out QuadRemeshGuideInfluence influence);

    // With neither target there is nothing to size the quads by, so no tuple is output.
    if (!valueSet & !radiusSet)
    {
      access.AddError("Insufficient inputs.", $"The '{access.NameIn(0)}' and '{access.NameIn(1)}' inputs may not both be empty.");
      return;
    }

    // Supplying both is allowed: the count branch below wins, and length is left out of the tuple.
    if (valueSet & radiusSet)
      access.AddWarning("Overconstrained inputs.", $"when the '{access.NameIn(0)}' input is set, the '{access.NameIn(1)}' input will be ignored.");

    var tuple = NTuple.Empty;

    // Adaptive keys are written only in count mode. A negative adaptive size writes no key, so
    // Parse keeps the parameter default.
    if (valueSet)
    {
      tuple += ("count", Garden.Pear(size, null));
      tuple += ("adaptive-count", Garden.Pear(adaptiveCount, null));

      if (adaptiveSize >= 0)
        tuple += ("adaptive-size", Garden.Pear(adaptiveSize, null));
    }
    else
      tuple += ("length", Garden.Pear(length, null));

    // None has no case here, so no 'maintain-edges' key is written and Parse leaves
    // PreserveMeshArrayEdgesMode at its default.
    switch (maintainEdges)
    {
      case QuadRemeshEdgeBehaviour.Smart:
        tuple += ("maintain-edges", Garden.Pear("smart", null));
        break;
      case QuadRemeshEdgeBehaviour.Strict:
        tuple += ("maintain-edges", Garden.Pear("strict", null));
        break;
    }

    // Both true and false are written, so Parse sets DetectHardEdges either way.
    tuple += ("maintain-creases", Garden.Pear(maintainCreases, null));

    // None writes no 'symmetry' key, so Parse leaves SymmetryAxis at its default.
    switch (symmetry)
    {
      case QuadRemeshSymmetry.X:
        tuple += ("symmetry", Garden.Pear("x", null));
        break;
      case QuadRemeshSymmetry.Y:
        tuple += ("symmetry", Garden.Pear("y", null));
        break;
      case QuadRemeshSymmetry.Z:
        tuple += ("symmetry", Garden.Pear("z", null));
        break;
    }

    // Any enum value other than these three writes no 'influence' key.
    switch (influence)
    {
      case QuadRemeshGuideInfluence.Approximate:
        tuple += ("influence", Garden.Pear("approximate", null));
        break;
      case QuadRemeshGuideInfluence.Coincident:
        tuple += ("influence", Garden.Pear("coincident", null));
        break;
      case QuadRemeshGuideInfluence.Perpendicular:
        tuple += ("influence", Garden.Pear("perpendicular", null));
        break;
    }

    access.SetItem(0, tuple);
  }
  /// <summary>
  /// Parse quad remesh parameters from quad remesh options tuple.
  /// </summary>
  public static QuadRemeshParameters Parse(NTuple tuple)
  {
    // Starts from default parameters, and each key that is present overrides one property.
    var result = new QuadRemeshParameters();

    // Length is tested before count, so a tuple holding both uses the length, although tuples from
    // Process hold only one. The negated comparison also rejects NaN, because NaN > tolerance is
    // false: a length of 0 or NaN throws, and 0.5 is accepted.
    if (tuple.Get("length", StringComparison.OrdinalIgnoreCase, out double length))
    {
      if (!(length > RhinoMath.ZeroTolerance))
        throw new ArgumentException("Quad remesh target edge length must be a positive value.");
      else
        result.TargetEdgeLength = length;
    }
    else if (tuple.Get("count", StringComparison.OrdinalIgnoreCase, out int count))
    {
      // A zero or negative count throws, while for example 2000 becomes TargetQuadCount 2000.
      if (count <= 0)
        throw new ArgumentException("Quad remesh target count must be a positive value.");
      else
        result.TargetQuadCount = count;
    }
    else
      throw new ArgumentException("Quad remesh parameters must either contain a 'length' or a 'count' value.");


    // This and the following keys are optional, and when one is absent its property keeps the
    // constructor default.
    if (tuple.Get("adaptive-count", StringComparison.OrdinalIgnoreCase, out bool adaptiveCount))
      result.AdaptiveQuadCount = adaptiveCount;

    // The size is clipped to 0..100 before it is widened to double, so 150 becomes 100.0 and -5
    // becomes 0.0.
    if (tuple.Get("adaptive-size", StringComparison.OrdinalIgnoreCase, out int size))
      result.AdaptiveSize = (double) size.Clip(0, 100);

    // The spellings smart and strict map to 1 and 2 without regard to case, and any other string
    // leaves the mode unchanged; a value that is not a string but is an integer is used directly
    // as the mode.
    if (tuple.Get("maintain-edges", StringComparison.OrdinalIgnoreCase, out string maintainEdges))
    {
      if (string.Equals(maintainEdges, "smart", StringComparison.OrdinalIgnoreCase))
        result.PreserveMeshArrayEdgesMode = 1;
      else if (string.Equals(maintainEdges, "strict", StringComparison.OrdinalIgnoreCase))
        result.PreserveMeshArrayEdgesMode = 2;
    }
    else if (tuple.Get("maintain-edges", StringComparison.OrdinalIgnoreCase, out int edgesInt))
      result.PreserveMeshArrayEdgesMode = edgesInt;

    if (tuple.Get("maintain-creases", StringComparison.OrdinalIgnoreCase, out bool maintainCreases))
      result.DetectHardEdges = maintainCreases;

    if (tuple.Get("symmetry", StringComparison.OrdinalIgnoreCase, out string symmetry))
    {
      // Only the first character is compared after lower-casing, so 'x' and 'X-axis' both select
      // X, and any other letter leaves the axis unchanged.
      switch (symmetry.ToLowerInvariant()[0])
      {
        case 'x':
          result.SymmetryAxis = QuadRemeshSymmetryAxis.X;
          break;
        case 'y':
          result.SymmetryAxis = QuadRemeshSymmetryAxis.Y;
          break;
        case 'z':
          result.SymmetryAxis = QuadRemeshSymmetryAxis.Z;
          break;
      }
    }

    // Follows the same pattern as maintain-edges: approximate maps to 0, coincident to 1 and
    // perpendicular to 2, or a raw integer is used as it stands.
    if (tuple.Get("influence", StringComparison.OrdinalIgnoreCase, out string influence))
    {
      if (string.Equals(influence, "approximate", StringComparison.OrdinalIgnoreCase))
        result.GuideCurveInfluence = 0;
      else if (string.Equals(influence, "coincident", StringComparison.OrdinalIgnoreCase))
        result.GuideCurveInfluence = 1;
      else if (string.Equals(influence, "perpendicular", StringComparison.OrdinalIgnoreCase))
        result.GuideCurveInfluence = 2;
    }
    else if (tuple.Get("influence", StringComparison.OrdinalIgnoreCase, out int influenceInt))
      result.GuideCurveInfluence = influenceInt;

    return result;
  }
}

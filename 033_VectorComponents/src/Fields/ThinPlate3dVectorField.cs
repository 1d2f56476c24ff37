using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;

using System;
using System.Collections.Generic;
using System.Linq;

namespace VectorComponents.Fields;

/// <summary>
/// Create a 3d field seeded by a limited number of known values, interpolated based on surrounding known values.
/// </summary>
[IoId("00000000-6c26-44e2-b594-11418c99c465")]
[Author("JaneD")]
public sealed class ThinPlate3dVectorField : Component
{
  /// <summary>
  /// Create a 3d interpolation field out of unstructured vector samples.
  /// </summary>
  public ThinPlate3dVectorField() : base(
    new Nomen("Vector Sample Field", "Create a 3D interpolation field out of unstructured vector samples.", "Vector", "Field", 1, Rank.Normal))
  {
  }

  /// <inheritdoc />
  public ThinPlate3dVectorField(GrasshopperIO.IReader reader) : base(reader)
  {
  }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddPoint("Points", "Pt", "Sample points. Can be omitted if all vectors have anchor meta data.", Access.Twig, Requirement.MayBeMissing);
    inputs.AddVector("Values", "Vl", "Sample values.", Access.Twig);
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddField("Interpolation Field", "Fl", "Field interpolating the vectors.");
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    // Read inputs, confirm match.
    access.GetTwig(0, out Twig<Rhino.Geometry.Point3d> pointTwig);
    access.GetTwig(1, out Twig<Rhino.Geometry.Vector3d> valueTwig);

    // Points and vectors are paired by index, so the counts must match before filtering. Without
    // points, each vector's anchor meta data is its sample point.
    if (pointTwig != null)
      access.VerifyEqualTwigItemCount(pointTwig, valueTwig, "points", "values");

    var points2 = new List<Rhino.Geometry.Point3d>();
    var values2 = new List<Rhino.Geometry.Vector3d>();
    for (int i = 0; i < (pointTwig?.LeafCount ?? valueTwig.LeafCount); i++)
    {
      // A null on either side, or a missing anchor, drops the whole pair, keeping the two lists aligned.
      if ((pointTwig?.NullAt(i) ?? false) || valueTwig.NullAt(i))
        continue;
      Rhino.Geometry.Point3d point;
      if (pointTwig != null)
        point = pointTwig.ItemAt(i);
      else if (!valueTwig.MetaAt(i).HasVectorAnchor(out point))
        continue;
      var vector = valueTwig.ItemAt(i);
      // Invalid points or vectors are skipped silently; only the remaining pairs seed the field.
      if (!point.IsValid || !vector.IsValid)
        continue;
      points2.Add(point);
      values2.Add(vector);
    }

    // Set output.
    switch (points2.Count)
    {
      case 0:
        access.AddError("Insufficient Samples", "At least a single valid sample is required.");
        break;
      // A single valid sample becomes a constant vector field, since there is nothing to
      // interpolate between.
      case 1:
        access.SetItem(0, new ConstantVectorField(values2[0]));
        break;
      // Only two or more valid pairs reach the interpolation field.
      default:
        access.SetItem(0, new VectorInterpolationField(points2.ToArray(), values2.ToArray()));
        break;
    }
  }
}

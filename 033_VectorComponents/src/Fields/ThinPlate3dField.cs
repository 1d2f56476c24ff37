/*
 * Builds a scalar field from paired point and value samples. Process reads both twigs, checks that
 * their counts match, then walks them by index and keeps only the pairs where both entries are
 * present and usable, so the kept points and values stay aligned. The number of surviving samples
 * picks the output: none raises an error, one becomes a constant field with that value, and two or
 * more feed an interpolation field.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VectorComponents.Fields;

/// <summary>
/// Create a 3d field seeded by a limited number of known values, interpolated based on surrounding known values.
/// </summary>
[IoId("00000000-ebcb-403c-991d-d96f8465eac9")]
[Author("JaneD")]
public sealed class ThinPlate3dField : Component
{
  /// <summary>
  /// Create a 3d interpolation field out of unstructured scalar samples.
  /// </summary>
  public ThinPlate3dField() : base(
    new Nomen("Scalar Sample Field",
      "Create a field seeded by a limited number of known values at given locations. Samples" +
      " are interpolated based on the surrounding known values.", "Vector", "Field", 1, Rank.Normal))
  {
  }

  /// <inheritdoc />
  public ThinPlate3dField(GrasshopperIO.IReader reader) : base(reader)
  {
  }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    // The five default points pair by index with the five default values below, so the component
    // yields an interpolation field with nothing wired in.
    inputs.AddPoint("Points", "Pt", "Sample points.", Access.Twig)
      .Set(new Rhino.Geometry.Point3d[]
      {
        new(0.0, 0.0, 0.0),
        new(1.0, 0.0, 0.0),
        new(1.0, 1.0, 0.0),
        new(2.0, 3.0, 0.0),
        new(1.0, 4.0, 0.0)
      });

    inputs.AddNumber("Values", "Vl", "Sample values.", Access.Twig)
      .Set(new double[] { 0.0, 1.0, 2.0, 3.0, 4.0 });
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddField("Interpolation Field", "Fl", "Field interpolating the values.");
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    // Read inputs, confirm match.
    access.GetTwig(0, out Twig<Rhino.Geometry.Point3d> pointTwig);
    access.GetTwig(1, out Twig<double> valueTwig);
    access.VerifyEqualTwigItemCount(pointTwig, valueTwig, "points", "values");

    var points = new List<Rhino.Geometry.Point3d>();
    var values = new List<double>();
    for (int i = 0; i < pointTwig.LeafCount; i++)
    {
      // A null on either side drops the whole pair; skipping only one of them would shift every
      // later value onto the wrong point.
      if (pointTwig.NullAt(i) || valueTwig.NullAt(i)) continue;
      var point = pointTwig.ItemAt(i);
      var value = valueTwig.ItemAt(i);
      // Invalid points and NaN or infinite values are filtered out as well. With the defaults, a
      // NaN at index 2 would leave four samples, which still gives an interpolation field.
      if (!point.IsValid || double.IsNaN(value) || double.IsInfinity(value)) continue;

      points.Add(point);
      values.Add(value);
    }

    // Set output.
    switch (points.Count)
    {
      case 0:
        access.AddError("Insufficient Samples", "At least a single valid sample is required.");
        break;
      // One sample carries no variation to interpolate, so the result is that value everywhere.
      case 1:
        access.SetItem(0, new ConstantScalarField(values[0]));
        break;
      default:
        access.SetItem(0, new ScalarInterpolationField(points.ToArray(), values.ToArray()));
        break;
    }
  }
}
